/*
 * Describes one storage: its ID, a RequireSame flag and an ItemGroup of allowed item IDs. ParseXML
 * fills it, or the content serializer does through SerializedAllowedItems, which converts between
 * the group and a plain string list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using System.Xml;
using System.Linq;

namespace GameLibrary
{
	public sealed class StorageDef
	{
		/// <summary>
		/// The getter copies the group into a list. The setter adds each ID to the existing group
		/// rather than replacing it.
		/// </summary>
		[ContentSerializer(FlattenContent = true, CollectionItemName = "AllowedItem")]
		private List<string> SerializedAllowedItems
		{
			get
			{
				return this.AllowedItems.AllowedItems.ToList<string>();
			}
			set
			{
				foreach (string allowedItemID in value)
				{
					this.AllowedItems.AddItem(allowedItemID);
				}
			}
		}

		public StorageDef()
		{
			this.AllowedItems = new ItemGroup();
		}

		public static StorageDef ParseXML(XmlNode xmlNode)
		{
			StorageDef storageDef = new StorageDef();
			storageDef.AllowedItems = new ItemGroup();
			foreach (XmlNode childNode in xmlNode.ChildNodes)
			{
				switch (childNode.Name)
				{
				case "StorageID":
					storageDef.StorageID = childNode.InnerText;
					continue;
				case "RequireSame":
				{
					bool requireSame;
					// Text that is not "true" or "false" leaves RequireSame false.
					if (bool.TryParse(childNode.InnerText, out requireSame))
					{
						storageDef.RequireSame = requireSame;
					}
					continue;
				}
				case "AllowedItem":
					storageDef.AllowedItems.AddItem(childNode.InnerText);
					continue;
				}
			}
			return storageDef;
		}

		public const string STORAGEID_NONE = "STORAGEID_NONE";

		[ContentSerializerIgnore]
		public ItemGroup AllowedItems;

		public string StorageID;

		[ContentSerializer(Optional = true)]
		public bool RequireSame;
	}
}
