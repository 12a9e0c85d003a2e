/*
 * Renames construction definitions in place when a boolean setting of their own, read through
 * LoadConfig, is on. That setting name differs from the one the body and material methods read, so
 * the two groups are switched separately. For each definition with a Name, a long chain of
 * exact-match tests replaces Name and in some branches ToolTip. Prefix and GroupName are then
 * renamed by lower-cased matches. The array passed in is returned after the changes.
 */
using System;
using System.Runtime.CompilerServices;
using GameLibrary;

namespace ConfigTools
{
	public partial class AdjectiveCatalog
	{
		/// <summary>
		/// Returns definitions itself, not a copy. The settings file is read even for an empty
		/// array, so a missing file still throws from LoadConfig.
		/// </summary>
		public ConstructionDef[] constructiondef(ConstructionDef[] definitions)
		{
			// Overwrites whatever bodydef, bodypartdef or materialproperty last stored in
			// LocalizationEnabled. LoadConfig gives true when the key is absent or unparsable, so
			// renaming is on unless the file sets this key to false.
			this.LocalizationEnabled = this.LoadConfig(StringDecoder.Decode("acsqđĄq㣨±ɡɳɟȭȣif̙̌ʥ̐̋ɯ"));
			if (this.LocalizationEnabled)
			{
				foreach (ConstructionDef constructionDef in definitions)
				{
					// A null Name skips the whole entry, including the Prefix and GroupName blocks
					// further down, which sit inside this test.
					if (constructionDef.Name != null)
					{
						// Name tests use string.Equals without lower-casing, so they are
						// case-sensitive, unlike the Prefix and GroupName tests below. A
						// definition spelled with different case passes through unchanged.
						if (constructionDef.Name.Equals(StringDecoder.Decode("qūɱ͡ѩ")))
						{
							constructionDef.Name = StringDecoder.Decode("");
							// This branch rewrites ToolTip together with Name. Branches that set
							// only Name leave ToolTip as it was loaded.
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						// Each test is a separate if that reads Name as already rewritten. A
						// replacement equal to a later key is renamed again, so reordering these
						// blocks can change the final names.
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
							// ToolTip is assigned even if the definition had none before, so a
							// match here always leaves a ToolTip set.
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							// Each test decodes its key again for every definition, so the work
							// grows with the number of tests times the number of definitions.
							constructionDef.Name = StringDecoder.Decode("хՁفܺ");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							// Name and ToolTip come from separate decodes; the ToolTip assignment
							// does not depend on the new Name.
							constructionDef.Name = StringDecoder.Decode("нՃٍ");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						// From here to the next ToolTip branch, tests set Name alone.
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							// This branch and the two after it rename together with ToolTip.
							constructionDef.Name = StringDecoder.Decode("ыՊغܻ");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("дԺلܸ1");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("фՇؿܸ1");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						// From here to the end of the Name chain, only one further branch touches
						// ToolTip.
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
							// This is the last Name branch that also rewrites ToolTip.
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						// Last Name test. After it, Name holds whatever the chain produced, and
						// the Prefix and GroupName checks below do not look at Name again.
						if (constructionDef.Name.Equals(StringDecoder.Decode("")))
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						// A null Prefix skips only this block; the GroupName block still runs.
						if (constructionDef.Prefix != null)
						{
							// Prefix tests lower-case the current value, so a key with upper-case
							// letters cannot match. As in the Name chain, each if sees the result
							// of the ones above it.
							if (constructionDef.Prefix.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.Prefix = StringDecoder.Decode("");
							}
							if (constructionDef.Prefix.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.Prefix = StringDecoder.Decode("");
							}
							if (constructionDef.Prefix.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.Prefix = StringDecoder.Decode("");
							}
							if (constructionDef.Prefix.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.Prefix = StringDecoder.Decode("");
							}
							if (constructionDef.Prefix.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.Prefix = StringDecoder.Decode("");
							}
							if (constructionDef.Prefix.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.Prefix = StringDecoder.Decode("");
							}
							if (constructionDef.Prefix.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.Prefix = StringDecoder.Decode("");
							}
							if (constructionDef.Prefix.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.Prefix = StringDecoder.Decode("");
							}
							if (constructionDef.Prefix.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.Prefix = StringDecoder.Decode("");
							}
							if (constructionDef.Prefix.ToLower().Equals(StringDecoder.Decode("")))
							{
								// A Prefix that matched no key is kept as loaded.
								constructionDef.Prefix = StringDecoder.Decode("");
							}
						}
						// GroupName is handled independently of Prefix, so both can change for the
						// same definition.
						if (constructionDef.GroupName != null)
						{
							// Same lower-cased, chained matching as Prefix: a GroupName rewritten
							// by one test is compared again by each following test.
							if (constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							if (constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							if (constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							if (constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							if (constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							if (constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							if (constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							if (constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							if (constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							if (constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							if (constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							if (constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							if (constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							if (constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							if (constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							if (constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							// Last GroupName test; a GroupName that matched none of the keys above
							// keeps its loaded value.
							if (constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode("")))
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
						}
					}
				}
			}
			// When the setting is off, the array comes back untouched; only LocalizationEnabled
			// was updated.
			return definitions;
		}
	}
}
