/*
 * Holds a content type, status code and string body for HttpResponseHeader.Write; subclasses can
 * set them through the protected setters.
 */
using System.Net;

namespace SolvoVia.Web
{
	public class RawHttpResponse
	{
		public string contentType { get; protected set; }
		public HttpStatusCode code { get; protected set; }
		public string body { get; protected set; }

		public RawHttpResponse()
		{ }

		public RawHttpResponse(string contentType, HttpStatusCode code, string body)
		{
			this.contentType = contentType;
			this.code = code;
			this.body = body;
		}
	}
}
