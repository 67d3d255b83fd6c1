using Solnerel.Types;

namespace Solnerel.Types
{
#if SOLNEREL_TYPES_011_RESULTVALUE // 019's ResultValue is the one built
    /// <summary>
    /// Negative values are successes that carry a caveat, so any value at or below zero counts as
    /// success and positive values are failures.
    /// </summary>
    public enum ResultValue
    {
        SuccessAudioInputIncompatible = -4,
        SuccessNetworkShareUnavailable = -3,
        SuccessNoInput = -2,
        SuccessNoChange = -1,
        Success = 0,
        /// <summary>
        /// Values from here implicitly number upward from 1, so inserting a member shifts every
        /// later code.
        /// </summary>
        AggregatedFailure,
        InvalidParameters,
        NullParameter,
        LookupFailed,
        InternalNullData,
        SerializationError,
        LowLevelFailed,
        OperationFailed,
        OperationInvalid,
        NoInputSignal,
        FormatNotSupported,
        InternalDataIncorrect,
        ResourceUnavailable,
        OperationCanceled,
        SettingsNotSupported,

        /// <summary>
        /// Web and authentication failures occupy an explicit 4000 range, kept apart from the
        /// generic failures.
        /// </summary>
        AuthenticationFailed = 4000,
        WebProtocolError = 4001,
        WebServiceCallFailed = 4002,
        WebServiceCallTimedOut = 4003,
        AuthenticationPermissionDenied = 4004,
        /// <summary>
        /// Remoting and serial failures start at 5000 and number upward implicitly, so new members
        /// belong at the end.
        /// </summary>
        RemotingInitFailed = 5000,
        RemotingFailed,
        SV2CredentialsNotFound,
        WebResponseEmpty,
        RS232ConfigFileOpenParseError,
        RS232ConfigFileInvalid,
        RS232NetworkSetupFailed,
        RS232SerialPortOpenFailure,
        RS232SerialPortConfigureFailure,
        PipelineRuleViolationFailure,
        ConnectionNotAllowed,
        ConnectionRefused
    }

#endif

    /// <summary>
    /// Ok is zero and every other member is a failure; members are numbered implicitly, so order is
    /// part of the value.
    /// </summary>
    public enum LowLevelReturnCode
    {
        Ok,
        Success = Ok,
        Fail,
        FailBadParameter,
        FailNotSupported,
        FailMissingResource,
        FailInvalidOperation,
        FailNotImplemented,
        FailNotEnoughMemory,
        FailConnectionImpossible,
        FailRecordingPathInvalid,
        FailRecordingCannotWrite,
        FailRecordingStorageFull,
        FailInputPortNotAvailable,
        FailOutputPortNotAvailable,
        FailVideoModeChanged,
        FailConnectionLost,
        FailDeviceNotPresent,
        FailDeviceUsed,
        FailModulesNotOnSameSession,
        FailNoVideoSignal,
        FailInvalidFilePath,
        FailModuleInvalid,
        FailEnumerationEnded,
        FailPictureSizeTooLarge,
        FailInvalidFileFormat,
        FailNetServerCannotStart,
        FailVoutMissingBandwidth,
        FailCannotEnableVout,
        FailInvalidModuleConnection,
        FailAudioModeChanged,
        FailNoAudioSignal,
        FailCannotEnableAout,
        FailInvalidModuleState,
        FailMultiProcessSession,
        FailUnsupportedFormat,
        FailInvalidUserIo,
        FailOutputPortDisabled,
        FailSecureLink,
        FailSecureSession,
        FailCriticalDecoderEos,
        FailNetworkTooSlow,
        FailModuleNotEnabled,
        FailHdcpContentViolation
    }
}
