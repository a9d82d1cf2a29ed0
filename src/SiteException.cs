/*
 * Exception that carries an HTTP status code in rspCode alongside its message.
 */
using System;

namespace PoliteMangadexDL
{
	public class SiteException : Exception
	{
		public readonly System.Net.HttpStatusCode rspCode;

		public SiteException(System.Net.HttpStatusCode rspCode, string message) : base(message)
		{
			this.rspCode = rspCode;
		}
	}
}
