using System.Net;

namespace MireNex
{
    public class ServerStatusChecker
    {
        WebRequest wreq;

        public ServerStatusChecker(string url)
        {
            wreq = WebRequest.Create(url);
        }

        public bool IsServerOnline()
        {
            try
            {
                // 20000 ms is 20 seconds; any exception, timeout included, makes the server count
                // as offline. The response is closed, so its connection is free again.
                wreq.Timeout = 20000;
                wreq.GetResponse().Close();
            }
            catch
            {
                return false;
            }

            return true;
        }

        public void AbortRequest()
        {
            wreq.Abort();
        }
    }
}
