/*
 * Checks for internet access by trying to open a stream to a public web address. Any exception,
 * such as a failed name lookup or timeout, yields false.
 */
using System.Net;
using System.Windows;

namespace VMSStudio
{
    class otherClasses
    {

        public static bool CheckForInternetConnection()
        {
            try
            {

                using (var client = new WebClient())
                {
                    // Only the opening matters; the stream is disposed unread.
                    using (var stream = client.OpenRead("http://www.google.com"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }


    }
}
