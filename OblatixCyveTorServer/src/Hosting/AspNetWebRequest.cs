/*
 * Copies details of the current HTTP request from IHttpContextAccessor once, at construction, and
 * exposes them through IWebRequest. ApiVersion stays writable and is set later by
 * ContentFormatSelectorMiddleware.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Oblatix.CyveTor.Server.Web;
using System;
using System.Linq;
using System.Net.Mime;

namespace Oblatix.CyveTor.Server.Hosting
{
	public class AspNetWebRequest : IWebRequest
	{
		public Uri Url { get; }

		public string ClientAddress { get; }

		public ContentType[] AcceptTypes { get; }

		public int ApiVersion { get; set; }

		public string UserHostName { get; }

		public string PathBase { get; }

		public AspNetWebRequest(IHttpContextAccessor httpContextAccessor)
		{
			Url = new Uri(httpContextAccessor.HttpContext.Request.GetEncodedUrl());
			UserHostName = httpContextAccessor.HttpContext.Request.Host.ToString();
			ClientAddress = httpContextAccessor.HttpContext.Connection.RemoteIpAddress.ToString();
			AcceptTypes = CreateAcceptTypes(httpContextAccessor.HttpContext);
			PathBase = httpContextAccessor.HttpContext.Request.PathBase;
		}

		/// <summary>
		/// Only the first Accept header value is read. "text/html, application/json" yields two
		/// ContentType entries, and a missing header yields an empty array.
		/// </summary>
		private ContentType[] CreateAcceptTypes(HttpContext context)
		{
			return (context.Request.Headers[Microsoft.Net.Http.Headers.HeaderNames.Accept].FirstOrDefault() ?? string.Empty)
			       .Split(',')
			       .Select(ct => ct.Trim())
			       .Where(ct => !string.IsNullOrEmpty(ct))
			       .Select(ct => new ContentType(ct))
			       .ToArray();
		}
	}
}
