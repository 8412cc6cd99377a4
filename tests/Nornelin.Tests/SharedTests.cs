using System;
using System.IO;
using System.Threading.Tasks;
using System.Text;
using System.Xml.Linq;
using Reader.Shared.Utilities;
using Xunit;

namespace Nornelin.Tests
{
	public class SharedTests
	{
		private static string Repair(string xml, out bool fixedXml)
		{
			var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml));
			return new XmlReparingTool().RepareXML(stream, xml, out fixedXml);
		}

		[Fact]
		public void BrokenXhtmlIsMendedIntoXml()
		{
			bool fixedXml;
			string result = Repair("<html><body><p>One<br>Two</p><p>Three</body></html>", out fixedXml);

			Assert.True(fixedXml);
			var document = XDocument.Parse(result);
			Assert.Equal("OneTwoThree", document.Root.Value);
		}

		[Fact]
		public void ValidXmlIsLeftAsItIs()
		{
			bool fixedXml;
			string xml = "<html><body><p>One</p></body></html>";

			Assert.Equal(xml, Repair(xml, out fixedXml));
			Assert.False(fixedXml);
		}

		[Fact]
		public void ControlCharactersDoNotMakeValidXmlBroken()
		{
			bool fixedXml;
			string xml = "<p>One\u0001 two</p>";

			Assert.Equal(xml, Repair(xml, out fixedXml));
			Assert.False(fixedXml);
		}

		[Fact]
		public void RunSyncKeepsTheCallAndItsContinuationsOnTheCallingThread()
		{
			int caller = Environment.CurrentManagedThreadId;
			int result = AsyncUtilities.RunSync(async () =>
			{
				await Task.Delay(10);
				await Task.Yield();
				return Environment.CurrentManagedThreadId;
			});

			Assert.Equal(caller, result);
			Assert.Throws<InvalidDataException>(() => AsyncUtilities.RunSync(async () => { await Task.Yield(); throw new InvalidDataException(); }));
		}
	}
}
