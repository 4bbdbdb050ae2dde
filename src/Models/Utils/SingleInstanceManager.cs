/*
 * Allows one running instance through a named mutex: EnsureSingleInstance exits the process with
 * code 0 when another process holds it.
 */
namespace UIApplication.Models.Utils
{
    internal class SingleInstanceManager
    {
        private static Mutex mutex;

        static SingleInstanceManager()
        {
            // With initiallyOwned true, the creating thread gets ownership only if the mutex did
            // not exist yet; WaitOne in TryAcquire then succeeds again on that thread, because
            // mutex ownership is recursive.
            mutex = new Mutex(true, "{16AE8F2F-32F7-412C-B5CF-729A46594A09}");
        }

        public static bool TryAcquire()
        {
            return mutex.WaitOne(TimeSpan.Zero, true);
        }

        public static void Release()
        {
            mutex.ReleaseMutex();
        }

        public static void EnsureSingleInstance()
        {
            if (!TryAcquire())
            {
                Environment.Exit(0);
            }
        }
    }
}
