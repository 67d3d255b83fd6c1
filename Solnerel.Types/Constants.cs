using Solnerel.Types;

namespace Solnerel.Types
{
#if SOLNEREL_TYPES_011_RESULTVALUE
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
        FailHdcpContentViolation,

        // The names the device layer and the programs test: each failure has its own value, after the ones above.
        Xmsl_RcNotAvailable,
        PARAMETER_ERROR,
        NOT_CREATED,
        eXMSL_FAILSECURE_SESSION_ERROR,
        UNINITIALIZED,
        BadParameter,
        NotSupported,
        Error,
        CmdFailed,
        XMSL_DHCP_SECURE_SESSION_FAILURE,
        ModuleNotCreatedError,
        ErrCode_Fail,
        eXMSL_FAILSECURE_LINK_ERROR,
        XmslSessionAlreadyCreatedError,
        XmslFailure,
        XMSL_RC_FS_Signal_Lost,
        NOT_CAPTURING,
        Missing,
        InvalidParameter,
        InvalidAudioPlayback,
        InvalidArgument,
        FAIL_GENERAL,
        DeviceDoesntExit,
        eXMSL_FAILSECURE_SESSION_STOPPED,
        XtoEdidValidationFailed,
        Xmsl_RcPrecondViolated,
        Xmsl_RcNotFound,
        Xmsl_RcInvalid,
        Xmsl_ALREADY_EXISTS,
        XmslFailSecureSessionError,
        XmslFailSecureLinkError,
        XMSL_TRANSMITTER_IDENTITY_ERROR,
        XMSL_STREAM_FAILURE_WATCHDOG_EXPIRATION,
        XMSL_SECURE_SESSION_EXPIRED,
        XMSL_SECURE_SESSION_DISCONNECTED,
        XMSL_SECURE_CONNECTION_EXPIRED,
        XMSL_RC_FS_SessionDrop,
        XMSL_PORT_INVALID_MODE,
        XMSL_INVALID_DST,
        XMSL_GENERAL_ERROR,
        Unknown,
        SYS_REINIT,
        NotRemovable,
        NotInitialized,
        NotExist,
        NOT_VALID,
        Mt2IoSourceIsLockedError,
        Mt2IoAudioDataNotLlrReachableError,
        ModuleNotReady,
        ModuleNotPresent,
        ModuleNotFound,
        ModuleIsNotCreated,
        ModuleDoesNotExist,
        LRC_NULL_VALUE_RCVD,
        InvalidPointer,
        INVALID_OPERATION,
        Failed,
        ErrorLowLevelLibraryNotInitialized,
        ERR_PARTIAL_OPERATION,
        DISCONNECTED,
        CaptureNotReady,
        AlreadyConnected,

        // Names of success: they equal Ok.
        SUCCESS = Ok,
        XMSL_RET_SUCCESS = Ok,
        Xmsl_RcOk = Ok,
        XmslSuccess = Ok,
        XI3_OK = Ok,
        NoError = Ok,
        None = Ok,
        MSG_SUCCESS = Ok,
        Xmsl_OK = Ok,
        OK = Ok,
        LRC_SUCCESS = Ok,
        ErrCode_Success = Ok,
        eXMSL_OK = Ok,
        Inf_Successful = Ok,
        XMSL_XLL_OK = Ok,
        XMSL_OK = Ok,
        XMSL_NO_ERROR = Ok
    }
}
