/*
 * Runs a local HttpListener that answers three requests with "hello", delaying the /slow one by
 * three seconds. It checks that WebClientEx with a one-second Timeout returns fast bodies but
 * throws a WebException with Timeout status on the slow one.
 */
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ElriDor.Tests
{
	public class WebClientExTests
	{
		[Fact]
		public void DownloadStringReturnsTheBodyAndTimesOutOnASlowAnswer()
		{
			const string prefix = "http://127.0.0.1:47613/";
			var listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			var server = Task.Run(() =>
			{
				for (int i = 0; i < 3; i++)
				{
					var context = listener.GetContext();
					if (context.Request.Url.AbsolutePath == "/slow")
						Thread.Sleep(3000);
					byte[] body = Encoding.UTF8.GetBytes("hello");
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			});
			try
			{
				var client = new WebClientEx { Timeout = 1000 };
				Assert.Equal("hello", client.DownloadString(prefix + "fast"));
				var error = Assert.Throws<WebException>(() => client.DownloadString(prefix + "slow"));
				Assert.Equal(WebExceptionStatus.Timeout, error.Status);
				// A client with the default timeout still gets its answer, which the server sends
				// after finishing the delayed reply.
				Assert.Equal("hello", new WebClientEx().DownloadString(prefix + "fast"));
			}
			finally
			{
				listener.Close();
			}
		}
	}
}
