namespace UIApplication.Models.Utils
{
    /// <summary>
    /// Codes carried by BRAROZOExceptions; the error page shows the number, so the order is part
    /// of what support staff read. NoError is 0 and the default.
    /// </summary>
    public enum ErrorCode
    {
        NoError,
        GeneralError,
        EULALoadingError,
        LegalNoticeLoadingError,
        DeviceNotFound,
        JsonParseError,
        JsonHashStringError,
        JsonDeviceIdError,
        JsonArrayError,
        JsonHttpUrlError,
        JsonArrayEmptyError,
        InstallerConfigError,
        DeviceConfigError,
        InvalidConfigAddressError,
        DownloadFileError,
        GeneralInstallerError,
        InstallerStateError,
        AppStateError,
        InstallerDownloadFailedError,
        NetworkNotAvailable,
        InvalidHashAlgorithmError,
        FileHashError,
        InstallError
    }
}
