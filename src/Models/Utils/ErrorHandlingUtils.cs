/*
 * Runs a UI action and turns any exception into navigation instead of letting it propagate.
 * BRAROZOExceptions keep their own code, and every other exception maps to GeneralError.
 * NetworkNotAvailable leads to NoNetworkPage, and other codes lead to ErrorPage with the code. The
 * three overloads cover a synchronous action, an awaitable action with a result, and one without a
 * result. Exceptions are logged at Trace level only and are never rethrown.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Navigation;
using NLog;
using UIApplication.Views;

namespace UIApplication.Models.Utils
{
    public static class ErrorHandlingUtils
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The specific catch must precede the general one; C# rejects the reverse order. ErrorCode
        /// stays NoError when the action finishes, so no navigation happens.
        /// </summary>
        public static void Execute(Action action, NavigationService navigationService)
        {
            ErrorCode errorCode = ErrorCode.NoError;
            try
            {
                Logger.Trace("Trying to execute action..");
                action.Invoke();
            }
            catch (BRAROZOExceptions ex)
            {
                Logger.Trace($"Action excecution caused an exception of code {ex.Code}");
                errorCode = ex.Code;
            }
            catch (Exception e)
            {
                Logger.Trace($"Action execution cased a general type exception: {e}");
                errorCode = ErrorCode.GeneralError;
            }

            if (errorCode == ErrorCode.NetworkNotAvailable)
            {
                navigationService.Navigate(new NoNetworkPage());
            }
            else if (errorCode != ErrorCode.NoError)
            {
                navigationService.Navigate(new ErrorPage(errorCode));
            }
        }

		/// <summary>
		/// A successful action returns from inside the try, so the code after the catches runs only
		/// after an exception. That is why navigation there is unconditional. A null produced by
		/// the action itself, such as FetchConnectedDevice finding no device, passes straight
		/// through without navigating. The class constraint allows null as the failure result.
		/// </summary>
		public static async Task<T?> Execute<T>(Func<Task<T>> action, NavigationService navigationService) where T : class
        {
            ErrorCode errorCode = ErrorCode.NoError;
            try
            {
                Logger.Trace("Trying to execute awaitable action..");
                return await action.Invoke();
            }
            catch (BRAROZOExceptions ex)
            {
				Logger.Trace($"Action excecution caused an exception of code {ex.Code}");
                errorCode = ex.Code;
            }
            catch (Exception e) 
            {
                Logger.Trace($"Action execution cased a general type exception: {e}");
                errorCode = ErrorCode.GeneralError;
            }

            if (errorCode == ErrorCode.NetworkNotAvailable)
            {
                navigationService.Navigate(new NoNetworkPage());
            }
            else
            {
                navigationService.Navigate(new ErrorPage(errorCode));
            }

            return null;
        }
        /// <summary>
        /// Awaiting inside the try means faults from the returned task are caught here rather than
        /// left on the task.
        /// </summary>
        public static async Task Execute(Func<Task> action, NavigationService navigationService)
        {
            ErrorCode errorCode = ErrorCode.NoError;

			try
			{
                Logger.Trace("Trying to execute action..");
                await action.Invoke();
            }
            catch (BRAROZOExceptions ex)
            {
				Logger.Trace($"Action excecution caused an exception of code {ex.Code}");
                errorCode = ex.Code;
            }
            catch (Exception e)
            {
                Logger.Trace($"Action execution cased a general type exception: {e}");
                errorCode = ErrorCode.GeneralError;
            }

            if (errorCode == ErrorCode.NetworkNotAvailable)
            {
                navigationService.Navigate(new NoNetworkPage());
            }
            else if (errorCode != ErrorCode.NoError)
            {
                navigationService.Navigate(new ErrorPage(errorCode));
            }
        }
    }
}
