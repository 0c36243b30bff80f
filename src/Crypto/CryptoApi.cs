/*
 * Declares the Windows CryptoAPI functions and structures needed to sign, encrypt and decrypt
 * messages and to manage a provider context and local memory. Callers fill one of the *_PARA
 * structures, set its cbSize to the marshalled size of that structure, and pass it by reference to
 * the matching crypt32 function. Those functions use the usual CryptoAPI two-call pattern. A first
 * call with a null output buffer returns only the required length, and a second call with a buffer
 * of that length gets the data.
 */
using System;
using System.Runtime.InteropServices;

namespace CheckReportClient.Crypto
{
    /// <summary>
    /// Объявления функций и структур Windows CryptoAPI (kernel32, advapi32, crypt32)
    /// </summary>
    public static class CryptoApi
    {
        #region Константы
        /// <summary>
        /// ГОСТ Р 34.11/34.10-2001: алгоритм хеширования для подписи
        /// </summary>
        public const string szOID_CP_GOST_R3411_R3410 = "1.2.643.2.2.4";
        /// <summary>
        /// ГОСТ 28147-89: алгоритм шифрования содержимого
        /// </summary>
        public const string szOID_CP_GOST_28147 = "1.2.643.2.2.21";

        /// <summary>
        /// Passed as dwProvType to CryptAcquireContext; this is the only provider type declared
        /// here.
        /// </summary>
        public enum ProviderType : uint
        {
            PROV_GOST_2001_DH = 75
        }

        [Flags]
        public enum ContextFlags : uint
        {
            /// <summary>
            /// With this flag CryptAcquireContext opens a context without a key container, so
            /// pszContainer is passed as null and the context cannot use private keys.
            /// </summary>
            CRYPT_VERIFYCONTEXT = 0xF0000000
        }
        #endregion
        #region Структуры
        /// <summary>
        /// Sequential layout keeps the native field order; pbData is pointer-sized, so the
        /// marshalled size differs between 32-bit and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CRYPT_OBJID_BLOB
        {
            /// <summary>
            /// Number of bytes at pbData; zero with a null pointer means no algorithm parameters.
            /// </summary>
            public int cbData;
            public IntPtr pbData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CRYPT_ALGORITHM_IDENTIFIER
        {
            /// <summary>
            /// CryptoAPI expects pszObjId as a null-terminated ANSI string, such as the szOID
            /// constants above.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string pszObjId;
            public CRYPT_OBJID_BLOB Parameters;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CRYPT_SIGN_MESSAGE_PARA
        {
            /// <summary>
            /// Must hold Marshal.SizeOf of this structure, because CryptoAPI uses cbSize to
            /// recognise the structure version.
            /// </summary>
            public int cbSize;
            /// <summary>
            /// A combination of the PkcsUtils encoding constants, for example X509_ASN_ENCODING |
            /// PKCS_7_ASN_ENCODING = 0x10001.
            /// </summary>
            public UInt32 dwMsgEncodingType;
            /// <summary>
            /// Native certificate context of the signer, whose private key signs the message.
            /// </summary>
            public IntPtr pSigningCert;
            public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
            public IntPtr pvHashAuxInfo;
            /// <summary>
            /// Count of certificate context pointers in the array at rgpMsgCert that are embedded
            /// in the signed message.
            /// </summary>
            public int cMsgCert;
            public IntPtr rgpMsgCert;
            public int cMsgCrl;
            public IntPtr rgpMsgCrl;
            public int cAuthAttr;
            public IntPtr rgAuthAttr;
            public int cUnauthAttr;
            public IntPtr rgUnauthAttr;
            public int dwFlags;
            public int dwInnerContentType;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CRYPT_ENCRYPT_MESSAGE_PARA
        {
            public int cbSize;
            public UInt32 dwMsgEncodingType;
            /// <summary>
            /// Provider handle, such as one obtained through CryptAcquireContext, used for the
            /// content encryption.
            /// </summary>
            public IntPtr hCryptProv;
            public CRYPT_ALGORITHM_IDENTIFIER ContentEncryptionAlgorithm;
            public IntPtr pvEncryptionAuxInfo;
            public int dwFlags;
            public int dwInnerContentType;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CRYPT_DECRYPT_MESSAGE_PARA
        {
            public int cbSize;
            public UInt32 dwMsgAndCertEncodingType;
            /// <summary>
            /// Count of store handles at rghCertStore; the recipient certificate with a private key
            /// is looked up in these stores.
            /// </summary>
            public int cCertStore;
            public IntPtr rghCertStore;
        }
        #endregion
        #region Функции
        /// <summary>
        /// The managed name differs from the export, so EntryPoint maps it back to LocalAlloc. The
        /// raw IntPtr result must be released with LocalFree. On failure it is IntPtr.Zero, and
        /// SetLastError makes the reason available through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LocalAlloc", SetLastError = true)]
        public static extern IntPtr LocalAlloc_NoSafeHandle(int uFlags, int uBytes);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr LocalFree(IntPtr hMem);

        /// <summary>
        /// CharSet.Unicode binds to CryptAcquireContextW, so the container and provider names go as
        /// UTF-16. The handle written to hProv must be released with CryptReleaseContext.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CryptAcquireContext(ref IntPtr hProv, string pszContainer, string pszProvider, UInt32 dwProvType, ContextFlags dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptReleaseContext(IntPtr hProv, int dwFlags);

        /// <summary>
        /// rgpbToBeSigned and rgcbToBeSigned are parallel arrays with cToBeSigned entries. When
        /// fDetachedSignature is true, the content is left out of the signed blob.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CryptSignMessage(ref CRYPT_SIGN_MESSAGE_PARA pSignPara, bool fDetachedSignature, int cToBeSigned, IntPtr[] rgpbToBeSigned, int[] rgcbToBeSigned, byte[] pbSignedBlob, ref int pcbSignedBlob);

        /// <summary>
        /// pcbEncryptedBlob carries the buffer size in and the actual or required length out.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CryptEncryptMessage(ref CRYPT_ENCRYPT_MESSAGE_PARA pEncryptPara, int cRecipientCert, IntPtr[] rgpRecipientCert, byte[] pbToBeEncrypted, int cbToBeEncrypted, byte[] pbEncryptedBlob, ref int pcbEncryptedBlob);

        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CryptDecryptMessage(ref CRYPT_DECRYPT_MESSAGE_PARA pDecryptPara, byte[] pbEncryptedBlob, int cbEncryptedBlob, byte[] pbDecrypted, ref int pcbDecrypted, IntPtr ppXchgCert);
        #endregion
    }
}
