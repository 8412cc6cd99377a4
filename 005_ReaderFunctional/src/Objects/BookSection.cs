/*
 * Holds a section's id, file path and body text; the body can be loaded lazily through the GetBody
 * delegate.
 */
using System;
using System.Xml.Serialization;
using Client.ELNONIX.Managers;

namespace Reader.Functional.Objects
{
	public class BookSection
	{
		private string body;
		public delegate string GetBodyHandler();
		public GetBodyHandler GetBody;

		public string Id { get; set; }

		public string Body
		{
			get
			{
				// The delegate runs only while the body is null or empty, so a non-empty result is
				// cached and an empty one makes the next read run it again.
				if (String.IsNullOrEmpty(body) && GetBody != null)
				{
					body = GetBody();
				}

				return body;
			}
			set
			{
				body = value;
			}
		}

		public string FilePath { get; set; }
	}
}
