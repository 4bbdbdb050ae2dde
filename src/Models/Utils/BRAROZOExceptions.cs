/*
 * Defines the application's exception types, each carrying an ErrorCode that its parameterless
 * constructor assigns. A directly thrown base instance keeps the default GeneralError.
 * ErrorHandlingUtils catches the base type and chooses a page from Code alone: NetworkNotAvailable
 * leads to a no-network page and every other code to an error page. No constructor takes a message
 * or an inner exception, so the code and the concrete type are all an instance carries. A subclass
 * of an intermediate type overwrites the code, because the base constructor has already run.
 */
using System;

namespace UIApplication.Models.Utils
{
    public class BRAROZOExceptions : Exception
    {
        /// <summary>
        /// The setter is protected, so only subclasses can change the code. Each subclass assigns
        /// it once, in its constructor.
        /// </summary>
        public ErrorCode Code { get; protected set; } = ErrorCode.GeneralError;
    }

    // View loading Exceptions
    public class EULALoadingException : BRAROZOExceptions {
        public EULALoadingException() { this.Code = ErrorCode.EULALoadingError; }
    }
    public class LegalNoticeLoadingException : BRAROZOExceptions
    {
        public LegalNoticeLoadingException() { this.Code = ErrorCode.LegalNoticeLoadingError; }
    }

    // Generic Exceptions
    public class DeviceNotFoundException : BRAROZOExceptions
    {
        public DeviceNotFoundException() { this.Code = ErrorCode.DeviceNotFound; }
    }
    /// <summary>
    /// Catching this type also catches the five Json* types below. Their own constructors replace
    /// JsonParseError after this one runs, so each keeps its specific code.
    /// </summary>
    public class BRAROZOJsonException : BRAROZOExceptions {
        public BRAROZOJsonException() { this.Code = ErrorCode.JsonParseError; }
    }
    public class JsonHashStringException : BRAROZOJsonException { 
        public JsonHashStringException() { this.Code = ErrorCode.JsonHashStringError; } 
    }
    public class JsonDeviceIdException : BRAROZOJsonException { 
        public JsonDeviceIdException() { this.Code = ErrorCode.JsonDeviceIdError; } 
    }
    public class JsonArrayException : BRAROZOJsonException { 
        public JsonArrayException() { this.Code = ErrorCode.JsonArrayError; } 
    }
    public class JsonHttpUrlException : BRAROZOJsonException { 
        public JsonHttpUrlException() { this.Code = ErrorCode.JsonHttpUrlError; } 
    }
    public class JsonArrayEmptyException : BRAROZOJsonException { 
        public JsonArrayEmptyException() { this.Code = ErrorCode.JsonArrayEmptyError; } 
    }
    public class InstallerConfigException : BRAROZOExceptions
    {
        public InstallerConfigException() { this.Code = ErrorCode.InstallerConfigError; }
    }
    public class DeviceConfigException : BRAROZOExceptions
    {
        public DeviceConfigException() { this.Code = ErrorCode.DeviceConfigError; }
    }
    public class InvalidConfigAddressException : BRAROZOExceptions
    {
        public InvalidConfigAddressException() { this.Code = ErrorCode.InvalidConfigAddressError; }
    }

    // Downloader exceptions
    public class DownloadFileException : BRAROZOExceptions
    {
        public DownloadFileException() { this.Code = ErrorCode.DownloadFileError; }
    }

    // Installer exceptions
    public class InstallerExceptions : BRAROZOExceptions {
        public InstallerExceptions() { this.Code = ErrorCode.GeneralInstallerError; }
    }
    /// <summary>
    /// InstallException and UninstallException reuse GeneralInstallerError, the same code as their
    /// base. The error page therefore cannot tell them apart; only the exception type differs.
    /// </summary>
    public class InstallException : InstallerExceptions {
        public InstallException() { this.Code = ErrorCode.GeneralInstallerError; }
    }
    public class InstallerStateException : InstallerExceptions
    {
        public InstallerStateException() { this.Code = ErrorCode.InstallerStateError; }
    }
    public class AppStateException : InstallerExceptions
    {
        public AppStateException() { this.Code = ErrorCode.AppStateError; }
    }
    public class InstallerDownloadFailed : InstallerExceptions {
        public InstallerDownloadFailed() { this.Code = ErrorCode.InstallerDownloadFailedError; }
    }
    public class UninstallException : InstallerExceptions {
        public UninstallException() { this.Code = ErrorCode.GeneralInstallerError; }
    }

    // Network exceptions
    public class NetworkNotAvailableException : BRAROZOExceptions
    {
        public NetworkNotAvailableException() { this.Code = ErrorCode.NetworkNotAvailable; }
    }

    public class InvalidHashAlgorithmException : BRAROZOExceptions
    {
        public InvalidHashAlgorithmException() { this.Code = ErrorCode.InvalidHashAlgorithmError; }
    }

    public class FileHashException : BRAROZOExceptions
    {
        public FileHashException() { this.Code = ErrorCode.FileHashError; }
    }
}
