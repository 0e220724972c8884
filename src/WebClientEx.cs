/*
 * Extends WebClient so each request it creates uses a configurable timeout.
 */
using System;
using System.Net;

namespace ElriDor
{
    public class WebClientEx : WebClient
    {

        public int Timeout { get; set; } = 100000;

   

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            // Timeout is in milliseconds, so the default 100000 gives each request 100 seconds.
            request.Timeout = this.Timeout;
            return request;
        }
    }
}
