/*
 * Sets a 1 MB receive buffer on the service point of each HTTP request this WebClient creates.
 */
using System;
using System.Net;

namespace App.Dispatch
{
    internal class BufferedWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var wr = base.GetWebRequest(address);

            ((HttpWebRequest)wr).ServicePoint.ReceiveBufferSize = 1024 * 1024; // 1MB

            return wr;
        }
    }
}
