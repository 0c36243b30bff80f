/*
 * Lists outcomes of a cryptographic operation: None, or the failing step.
 */
namespace CheckReportClient.Crypto
{
    /// <summary>
    /// Результат криптографической операции
    /// </summary>
    public enum CryptoError
    {
        None,
        Unknown,
        CryptoNotInitialized,
        CantSign,
        CantEcrypt,
        CantUncrypt
    }
}
