// Stand-in for the tile templates of the NotificationsExtensions library (not served by any
// package registry): each template fills the tile XML schema of the Windows tile catalog and
// turns it into a TileNotification. Only the templates and members the app calls are here.

using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Windows.UI.Notifications;

namespace NotificationsExtensions.TileContent
{
	public enum TileBranding
	{
		None,
		Logo,
		Name
	}

	public sealed class TileText
	{
		public string Text { get; set; }
	}

	public sealed class TileImage
	{
		public string Src { get; set; }
		public string Alt { get; set; }
	}

	public interface ISquareTileNotificationContent
	{
	}

	public interface ITileSquareText03 : ISquareTileNotificationContent
	{
		TileText TextBody1 { get; }
		TileText TextBody2 { get; }
		TileText TextBody3 { get; }
	}

	public interface ITileSquareImage : ISquareTileNotificationContent
	{
		TileImage Image { get; }
	}

	public interface IWideTileNotificationContent
	{
		ISquareTileNotificationContent SquareContent { get; set; }
		TileBranding Branding { get; set; }
		TileNotification CreateNotification();
	}

	public interface ITileWideSmallImageAndText05 : IWideTileNotificationContent
	{
		TileText TextHeading { get; }
		TileText TextBodyWrap { get; }
		TileImage Image { get; }
	}

	public interface ITileWideImage : IWideTileNotificationContent
	{
		TileImage Image { get; }
	}

	public interface ITileWideImageCollection : IWideTileNotificationContent
	{
		TileImage ImageMain { get; }
		TileImage ImageSmallColumn1Row1 { get; }
		TileImage ImageSmallColumn2Row1 { get; }
		TileImage ImageSmallColumn1Row2 { get; }
		TileImage ImageSmallColumn2Row2 { get; }
	}

	public static class TileContentFactory
	{
		public static ITileWideSmallImageAndText05 CreateTileWideSmallImageAndText05() { return new TileTemplate("TileWideSmallImageAndText05", 2, 1); }
		public static ITileSquareText03 CreateTileSquareText03() { return new TileTemplate("TileSquareText03", 4, 0); }
		public static ITileWideImage CreateTileWideImage() { return new TileTemplate("TileWideImage", 0, 1); }
		public static ITileSquareImage CreateTileSquareImage() { return new TileTemplate("TileSquareImage", 0, 1); }
		public static ITileWideImageCollection CreateTileWideImageCollection() { return new TileTemplate("TileWideImageCollection", 0, 5); }
	}

	/// <summary>
	/// A template's texts and images, numbered by their ids in the template's binding.
	/// </summary>
	internal sealed class TileTemplate : ITileWideSmallImageAndText05, ITileSquareText03, ITileWideImage, ITileSquareImage, ITileWideImageCollection
	{
		private readonly string _template;
		private readonly List<TileText> _texts;
		private readonly List<TileImage> _images;

		public TileTemplate(string template, int texts, int images)
		{
			_template = template;
			_texts = Enumerable.Range(0, texts).Select(i => new TileText()).ToList();
			_images = Enumerable.Range(0, images).Select(i => new TileImage()).ToList();
		}

		public TileText TextHeading { get { return _texts[0]; } }
		public TileText TextBodyWrap { get { return _texts[1]; } }
		public TileText TextBody1 { get { return _texts[0]; } }
		public TileText TextBody2 { get { return _texts[1]; } }
		public TileText TextBody3 { get { return _texts[2]; } }
		public TileImage Image { get { return _images[0]; } }
		public TileImage ImageMain { get { return _images[0]; } }
		public TileImage ImageSmallColumn1Row1 { get { return _images[1]; } }
		public TileImage ImageSmallColumn2Row1 { get { return _images[2]; } }
		public TileImage ImageSmallColumn1Row2 { get { return _images[3]; } }
		public TileImage ImageSmallColumn2Row2 { get { return _images[4]; } }
		public ISquareTileNotificationContent SquareContent { get; set; }
		public TileBranding Branding { get; set; } = TileBranding.Logo;

		private XElement Binding()
		{
			return new XElement("binding", new XAttribute("template", _template),
				_images.Select((image, i) => new XElement("image", new XAttribute("id", i + 1), new XAttribute("src", image.Src ?? ""), new XAttribute("alt", image.Alt ?? ""))),
				_texts.Select((text, i) => new XElement("text", new XAttribute("id", i + 1), text.Text ?? "")));
		}

		public TileNotification CreateNotification()
		{
			var visual = new XElement("visual", new XAttribute("version", 1), new XAttribute("branding", Branding.ToString().ToLowerInvariant()), Binding());
			var square = SquareContent as TileTemplate;
			if (square != null)
				visual.Add(square.Binding());
			var xml = new Windows.Data.Xml.Dom.XmlDocument();
			xml.LoadXml(new XElement("tile", visual).ToString());
			return new TileNotification(xml);
		}
	}
}
