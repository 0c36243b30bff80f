using System;

namespace CheckReportClient.Crypto
{
    /// <summary>
    /// Типы кодирования сообщений и сертификатов (wincrypt.h)
    /// </summary>
    public static class PkcsUtils
    {
        public const UInt32 X509_ASN_ENCODING = 0x1;
        public const UInt32 PKCS_7_ASN_ENCODING = 0x10000;
    }
}
