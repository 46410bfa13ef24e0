namespace FPReaderSystemTray
{
    /// <summary>
    /// The protocol's unsolicited event instance numbers (MsgCodec's MsgUnsolicitedEvent).
    /// </summary>
    public enum FingerprintReaderEvent
    {
        OnComplete
    }

    /// <summary>
    /// The protocol's integer instance numbers (MsgCodec's MsgInteger).
    /// </summary>
    public enum FingerprintReaderInteger
    {
        Connections,
        RxChars,
        TxChars,
        ArgExceptions,
        SocketExceptions,
        IoException,
        EnrollmentScan,
        VerificationScan,
        VerificationResults,
        IsFingerprintReaderAvailable,
        FingerprintsNeeded
    }

    /// <summary>
    /// The protocol's byte array instance numbers (MsgCodec's MsgByteArray).
    /// </summary>
    public enum FingerprintReaderByteArray
    {
        Template,
        JPEG,
        Features
    }
}
