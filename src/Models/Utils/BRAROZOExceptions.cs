using System;

namespace UIApplication.Models.Utils
{
    public class BRAROZOExceptions : Exception
    {
        /// <summary>
        /// This defaults to GeneralError, so subclasses that don't set a code still route to the
        /// error page rather than counting as NoError.
        /// </summary>
        public ErrorCode _code { get; protected set; } = ErrorCode.GeneralError;
    }

    // View loading Exceptions
    public class EULALoadingException : BRAROZOExceptions {
        /// <summary>
        /// Each subclass overwrites the code in its constructor, and the most-derived constructor
        /// runs last, so its code wins.
        /// </summary>
        public EULALoadingException() { this._code = ErrorCode.EULALoadingError; }
    }
    public class LegalNoticeLoadingException : BRAROZOExceptions
    {
        public LegalNoticeLoadingException() { this._code = ErrorCode.LegalNoticeLoadingError; }
    }

    // Generic Exceptions
    public class DeviceNotFoundException : BRAROZOExceptions
    {
        public DeviceNotFoundException() { this._code = ErrorCode.DeviceNotFound; }
    }
    public class BRAROZOJsonException : BRAROZOExceptions {
        public BRAROZOJsonException() { this._code = ErrorCode.JsonParseError; }
    }
    public class JsonHashStringException : BRAROZOJsonException { 
        public JsonHashStringException() { this._code = ErrorCode.JsonHashStringError; } 
    }
    public class JsonDeviceIdException : BRAROZOJsonException { 
        public JsonDeviceIdException() { this._code = ErrorCode.JsonDeviceIdError; } 
    }
    public class JsonArrayException : BRAROZOJsonException { 
        public JsonArrayException() { this._code = ErrorCode.JsonArrayError; } 
    }
    public class JsonHttpUrlException : BRAROZOJsonException { 
        public JsonHttpUrlException() { this._code = ErrorCode.JsonHttpUrlError; } 
    }
    public class JsonArrayEmptyException : BRAROZOJsonException { 
        public JsonArrayEmptyException() { this._code = ErrorCode.JsonArrayEmptyError; } 
    }
    public class InstallerConfigException : BRAROZOExceptions
    {
        public InstallerConfigException() { this._code = ErrorCode.InstallerConfigError; }
    }
    public class DeviceConfigException : BRAROZOExceptions
    {
        public DeviceConfigException() { this._code = ErrorCode.DeviceConfigError; }
    }
    public class InvalidConfigAddressException : BRAROZOExceptions
    {
        public InvalidConfigAddressException() { this._code = ErrorCode.InvalidConfigAddressError; }
    }

    // Downloader exceptions
    public class DownloadFileException : BRAROZOExceptions
    {
        public DownloadFileException() { this._code = ErrorCode.DownloadFileError; }
    }

    // Installer exceptions
    public class InstallerExceptions : BRAROZOExceptions {
        public InstallerExceptions() { this._code = ErrorCode.GeneralInstallerError; }
    }
    /// <summary>
    /// InstallException and UninstallException share GeneralInstallerError, so the error page
    /// cannot tell them apart from the base InstallerExceptions.
    /// </summary>
    public class InstallException : InstallerExceptions {
        public InstallException() { this._code = ErrorCode.GeneralInstallerError; }
    }
    public class InstallerStateException : InstallerExceptions
    {
        public InstallerStateException() { this._code = ErrorCode.InstallerStateError; }
    }
    public class AppStateException : InstallerExceptions
    {
        public AppStateException() { this._code = ErrorCode.AppStateError; }
    }
    public class InstallerDownloadFailed : InstallerExceptions {
        public InstallerDownloadFailed() { this._code = ErrorCode.InstallerDownloadFailedError; }
    }
    public class UninstallException : InstallerExceptions {
        public UninstallException() { this._code = ErrorCode.GeneralInstallerError; }
    }

    // Network exceptions
    public class NetworkNotAvailableException : BRAROZOExceptions
    {
        /// <summary>
        /// This is the only code that ErrorHandlingUtils routes to the no-network page instead of
        /// the error page.
        /// </summary>
        public NetworkNotAvailableException() { this._code = ErrorCode.NetworkNotAvailable; }
    }

    public class InvalidHashAlgorithmException : BRAROZOExceptions
    {
        public InvalidHashAlgorithmException() { this._code = ErrorCode.InvalidHashAlgorithmError; }
    }

    public class FileHashException : BRAROZOExceptions
    {
        public FileHashException() { this._code = ErrorCode.FileHashError; }
    }
}
