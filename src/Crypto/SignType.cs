namespace CheckReportClient.Crypto
{
    /// <summary>
    /// Тип подписи: присоединенная (данные внутри сообщения) или отсоединенная
    /// </summary>
    public enum SignType
    {
        Attached,
        Detached
    }
}
