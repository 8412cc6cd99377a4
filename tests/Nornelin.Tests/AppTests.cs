using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Client.ELNONIX.Objects;
using Nornelin.Utilities;
using Windows.UI.Xaml.Markup;
using Xunit;

namespace Nornelin.Tests
{
	/// <summary>
	/// What the app (001) reads and counts that runs without the Windows Runtime.
	/// </summary>
	public class AppTests
	{
		private static string Root
		{
			get
			{
				var folder = new DirectoryInfo(AppContext.BaseDirectory);
				while (!File.Exists(Path.Combine(folder.FullName, "Nornelin.slnx")))
					folder = folder.Parent;
				return folder.FullName;
			}
		}

		[Fact]
		public void EveryStringTheCodeReadsIsInTheResources()
		{
			var keys = XDocument.Load(Path.Combine(Root, "001_Nornelin", "Strings", "en-US", "Resources.resw"))
				.Root.Elements("data").Select(data => (string)data.Attribute("name")).ToList();
			var read = Directory.GetFiles(Root, "*.cs", SearchOption.AllDirectories)
				.Where(file => !file.Contains(Path.DirectorySeparatorChar + "tests" + Path.DirectorySeparatorChar) && !file.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar))
				.SelectMany(file => Regex.Matches(File.ReadAllText(file), @"GetString\(""(\w+)""\)").Select(match => match.Groups[1].Value))
				.Concat(new[] { CategoryKind.Read, CategoryKind.ToRead, CategoryKind.Reading }.Select(kind => "SystemCategory_" + (int)kind))
				.Distinct();

			Assert.Empty(read.Except(keys));
		}

		[Fact]
		public void TheBuildOutputHoldsEveryXamlAndImageTheAppLoads()
		{
			string app = Path.Combine(Root, "001_Nornelin");
			var loaded = Directory.GetFiles(Path.Combine(app, "src"), "*.xaml", SearchOption.AllDirectories)
				.Select(file => Path.GetRelativePath(Path.Combine(app, "src"), file))
				.Concat(Directory.GetFiles(Root, "*.*", SearchOption.AllDirectories)
					.Where(file => (file.EndsWith(".cs") || file.EndsWith(".xaml")) && !file.Contains(Path.DirectorySeparatorChar + "tests" + Path.DirectorySeparatorChar) && !file.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar))
					.SelectMany(file => Regex.Matches(File.ReadAllText(file), @"""(?:ms-appx://)?/((?:Images|Assets)/[\w./-]+\.(?:png|jpg))""").Select(match => match.Groups[1].Value)))
				.Distinct();

			Assert.Empty(loaded.Where(path => !File.Exists(Path.Combine(AppContext.BaseDirectory, path))));
		}

		[Fact]
		public void TheXamlRuntimeFindsEveryAppTypeTheMarkupNamesWithWhatItSetsAndEveryPageAFrameOpens()
		{
			object provider = Activator.CreateInstance(typeof(App).Assembly.GetType("Nornelin.Nornelin_XamlTypeInfo.XamlTypeInfoProvider"), true);
			Func<string, IXamlType> byName = name => (IXamlType)provider.GetType().GetMethod("GetXamlTypeByName").Invoke(provider, new object[] { name });
			string src = Path.Combine(Root, "001_Nornelin", "src");

			// The copies in the build output, as the runtime gets them: their events are hooked by Connect.
			foreach (var element in Directory.GetFiles(src, "*.xaml", SearchOption.AllDirectories)
				.SelectMany(file => XDocument.Load(Path.Combine(AppContext.BaseDirectory, Path.GetRelativePath(src, file))).Descendants())
				.Where(element => element.Name.NamespaceName.StartsWith("using:")))
			{
				string[] parts = element.Name.LocalName.Split('.');
				IXamlType type = byName(element.Name.NamespaceName.Substring(6) + "." + parts[0]);
				Assert.NotNull(type);
				var members = parts.Length > 1 ? new[] { parts[1] }
					: element.Attributes().Where(attribute => attribute.Name.Namespace == XNamespace.None && !attribute.IsNamespaceDeclaration).Select(attribute => attribute.Name.LocalName);
				foreach (string member in members)
					Assert.True(Sets(type, member), type.FullName + "." + member);
				if (parts.Length == 1 && element.Elements().Any(child => !child.Name.LocalName.Contains('.')))
					Assert.True(type.ContentProperty != null || !type.UnderlyingType.IsDefined(typeof(ContentPropertyAttribute), false), type.FullName);
			}
			foreach (Match page in Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories).SelectMany(file => Regex.Matches(File.ReadAllText(file), @"Navigate\(typeof\((\w+)\)")))
			{
				var type = typeof(App).Assembly.GetTypes().Single(t => t.Name == page.Groups[1].Value);
				Assert.True(byName(type.FullName).IsConstructible);
			}
		}

		// The app's types answer for their own members; one a system base type declares is the runtime's.
		private static bool Sets(IXamlType type, string member)
		{
			for (; type.UnderlyingType.Namespace.StartsWith("Nornelin"); type = type.BaseType)
				if (type.GetMember(member) != null)
					return true;
			return type.UnderlyingType.GetMember(member).Length > 0;
		}

		[Fact]
		public void ABookTileIdHoldsOnlyWhatATileIdMay()
		{
			var convert = typeof(Nornelin.TilesAndNotifications.TilesManager).GetMethod("ConvertPathToId", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

			// The import names a book by a GUID with hyphens.
			string id = (string)convert.Invoke(new Nornelin.TilesAndNotifications.TilesManager(), new object[] { "Books/0f8fad5b-d9cb-469f-a165-70867728950e.fb2" });

			Assert.Equal("0f8fad5bd9cb469fa16570867728950e", id);
		}

		[Fact]
		public void GoingToAPageShowsThatPageNumber()
		{
			const int items = 1100;
			int lastPage = ContentNavigationUtilities.PageStartIndexToPage(items - 1, items);

			Assert.Equal(5, lastPage);
			foreach (int page in new[] { 1, 2, 5 })
				Assert.Equal(page, ContentNavigationUtilities.PageStartIndexToPage(ContentNavigationUtilities.PageToIndex(page), items));
		}
	}
}
