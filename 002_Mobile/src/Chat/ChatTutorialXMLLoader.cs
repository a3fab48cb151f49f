/*
 * Builds tutorial pages from XML, one ChatTutorialPageViewItem per "Page" element directly under
 * the root, in document order. Each page takes its image, title and description attributes. Both
 * public overloads load an XDocument, from a path or from a stream, and share the private parser.
 * A null path or stream returns null rather than an empty list. A missing attribute reaches the
 * constructor as null through the string cast.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;
using Mobile.Core.Tools.Extentions;
using Mobile.Core.Tools;

namespace Mobile.Chat
{

	public static class ChatTutorialXMLLoader
	{
		public const string TutorialFileName = "ChatTutorial.xml";
		public const string TutorialFilePath = "Xmls/ChatTutorial";


		public static List<ChatTutorialPageViewItem> LoadTutorialItems(string resoucePath)
		{
			if(resoucePath != null)
			{
				return ChatTutorialXMLLoader.LoadTutorialItems(XDocument.Load(resoucePath));
			}

			return null;
		}

		public static List<ChatTutorialPageViewItem> LoadTutorialItems(Stream resourceStream)
		{
			if(resourceStream != null)
			{
				var doc = XDocument.Load(resourceStream);
				return ChatTutorialXMLLoader.LoadTutorialItems(doc);
			}

			return null;
		}

		static List<ChatTutorialPageViewItem> LoadTutorialItems(XDocument xmlDoc)
		{
			return xmlDoc.Root.Elements("Page").Select(
					   element => new ChatTutorialPageViewItem((string)element.Attribute("image"), (string)element.Attribute("title"), (string)element.Attribute("description"))).ToList();
		}
	}
}
