/*
 * Builds absolute URLs either from the current IWebRequest or from explicit scheme, host and
 * path-base parts. WebModule registers it once per lifetime scope.
 */
using System;
using System.Web;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.Web
{
	public class UrlHelper
	{
		private readonly IWebRequest _webRequest;

		public UrlHelper(IWebRequest webRequest)
		{
			_webRequest = webRequest;
		}

		public string GetAbsoluteUrl(string path)
		{
			return GetAbsoluteUrl(_webRequest.Url.Scheme, _webRequest.UserHostName, _webRequest.PathBase, path);
		}

		public static string GetAbsoluteUrl(string scheme, string host, string pathBase, string path)
		{
			var uri = new System.Uri(path, System.UriKind.RelativeOrAbsolute);
			if (uri.IsAbsoluteUri)
			{
				return path;
			}

			return $"{scheme}://{host}{(String.IsNullOrEmpty(pathBase) ? "/" : pathBase + "/")}{path.TrimStart('/')}";
		}
	}
}
