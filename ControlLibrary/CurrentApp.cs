using System.Threading;

namespace ControlLibrary
{
    /// <summary>
    /// 名前付き Mutex による二重起動の確認
    /// </summary>
    public class CurrentApp
    {
        private Mutex _mutex;

        /// <summary>
        /// 同じ key を持つ別のプロセスが動いていれば false
        /// </summary>
        public bool CheckCurrent(string key)
        {
            var mutex = new Mutex(true, key, out bool created);
            if (!created)
            {
                mutex.Dispose();
                return false;
            }
            _mutex = mutex;
            return true;
        }

        public void Close()
        {
            if (_mutex == null)
            {
                return;
            }
            try
            {
                _mutex.ReleaseMutex();
            }
            catch (System.ApplicationException)
            {
            }
            _mutex.Dispose();
            _mutex = null;
        }
    }
}
