using System;
using System.Runtime.CompilerServices;
using GameLibrary;

namespace ConfigTools
{
	public partial class AdjectiveCatalog
	{
		public ConstructionDef[] constructiondef(ConstructionDef[] definitions)
		{
			this.LocalizationEnabled = this.LoadConfig(StringDecoder.Decode("acsqđĄq㣨±ɡɳɟȭȣif̙̌ʥ̐̋ɯ"));
			bool enabled = this.LocalizationEnabled;
			if (enabled)
			{
				foreach (ConstructionDef constructionDef in definitions)
				{
					bool flag = constructionDef.Name == null;
					if (!flag)
					{
						bool flag2 = constructionDef.Name.Equals(StringDecoder.Decode("qūɱ͡ѩ"));
						if (flag2)
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						bool flag3 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag3)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag4 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag4)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag5 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag5)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag6 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag6)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag7 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag7)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag8 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag8)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag9 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag9)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag10 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag10)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag11 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag11)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag12 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag12)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag13 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag13)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag14 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag14)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag15 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag15)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag16 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag16)
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						bool flag17 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag17)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag18 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag18)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag19 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag19)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag20 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag20)
						{
							constructionDef.Name = StringDecoder.Decode("хՁفܺ");
						}
						bool flag21 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag21)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag22 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag22)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag23 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag23)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag24 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag24)
						{
							constructionDef.Name = StringDecoder.Decode("нՃٍ");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						bool flag25 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag25)
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						bool flag26 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag26)
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						bool flag27 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag27)
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						bool flag28 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag28)
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						bool flag29 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag29)
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						bool flag30 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag30)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag31 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag31)
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						bool flag32 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag32)
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						bool flag33 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag33)
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						bool flag34 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag34)
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						bool flag35 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag35)
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						bool flag36 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag36)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag37 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag37)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag38 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag38)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag39 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag39)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag40 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag40)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag41 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag41)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag42 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag42)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag43 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag43)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag44 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag44)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag45 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag45)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag46 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag46)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag47 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag47)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag48 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag48)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag49 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag49)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag50 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag50)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag51 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag51)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag52 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag52)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag53 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag53)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag54 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag54)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag55 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag55)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag56 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag56)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag57 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag57)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag58 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag58)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag59 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag59)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag60 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag60)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag61 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag61)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag62 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag62)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag63 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag63)
						{
							constructionDef.Name = StringDecoder.Decode("ыՊغܻ");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						bool flag64 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag64)
						{
							constructionDef.Name = StringDecoder.Decode("дԺلܸ1");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						bool flag65 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag65)
						{
							constructionDef.Name = StringDecoder.Decode("фՇؿܸ1");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						bool flag66 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag66)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag67 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag67)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag68 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag68)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag69 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag69)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag70 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag70)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag71 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag71)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag72 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag72)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag73 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag73)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag74 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag74)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag75 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag75)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag76 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag76)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag77 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag77)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag78 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag78)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag79 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag79)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag80 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag80)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag81 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag81)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag82 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag82)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag83 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag83)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag84 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag84)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag85 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag85)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag86 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag86)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag87 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag87)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag88 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag88)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag89 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag89)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag90 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag90)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag91 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag91)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag92 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag92)
						{
							constructionDef.Name = StringDecoder.Decode("");
							constructionDef.ToolTip = StringDecoder.Decode("");
						}
						bool flag93 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag93)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag94 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag94)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag95 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag95)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag96 = constructionDef.Name.Equals(StringDecoder.Decode(""));
						if (flag96)
						{
							constructionDef.Name = StringDecoder.Decode("");
						}
						bool flag97 = constructionDef.Prefix != null;
						if (flag97)
						{
							bool flag98 = constructionDef.Prefix.ToLower().Equals(StringDecoder.Decode(""));
							if (flag98)
							{
								constructionDef.Prefix = StringDecoder.Decode("");
							}
							bool flag99 = constructionDef.Prefix.ToLower().Equals(StringDecoder.Decode(""));
							if (flag99)
							{
								constructionDef.Prefix = StringDecoder.Decode("");
							}
							bool flag100 = constructionDef.Prefix.ToLower().Equals(StringDecoder.Decode(""));
							if (flag100)
							{
								constructionDef.Prefix = StringDecoder.Decode("");
							}
							bool flag101 = constructionDef.Prefix.ToLower().Equals(StringDecoder.Decode(""));
							if (flag101)
							{
								constructionDef.Prefix = StringDecoder.Decode("");
							}
							bool flag102 = constructionDef.Prefix.ToLower().Equals(StringDecoder.Decode(""));
							if (flag102)
							{
								constructionDef.Prefix = StringDecoder.Decode("");
							}
							bool flag103 = constructionDef.Prefix.ToLower().Equals(StringDecoder.Decode(""));
							if (flag103)
							{
								constructionDef.Prefix = StringDecoder.Decode("");
							}
							bool flag104 = constructionDef.Prefix.ToLower().Equals(StringDecoder.Decode(""));
							if (flag104)
							{
								constructionDef.Prefix = StringDecoder.Decode("");
							}
							bool flag105 = constructionDef.Prefix.ToLower().Equals(StringDecoder.Decode(""));
							if (flag105)
							{
								constructionDef.Prefix = StringDecoder.Decode("");
							}
							bool flag106 = constructionDef.Prefix.ToLower().Equals(StringDecoder.Decode(""));
							if (flag106)
							{
								constructionDef.Prefix = StringDecoder.Decode("");
							}
							bool flag107 = constructionDef.Prefix.ToLower().Equals(StringDecoder.Decode(""));
							if (flag107)
							{
								constructionDef.Prefix = StringDecoder.Decode("");
							}
						}
						bool flag108 = constructionDef.GroupName != null;
						if (flag108)
						{
							bool flag109 = constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode(""));
							if (flag109)
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							bool flag110 = constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode(""));
							if (flag110)
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							bool flag111 = constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode(""));
							if (flag111)
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							bool flag112 = constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode(""));
							if (flag112)
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							bool flag113 = constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode(""));
							if (flag113)
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							bool flag114 = constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode(""));
							if (flag114)
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							bool flag115 = constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode(""));
							if (flag115)
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							bool flag116 = constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode(""));
							if (flag116)
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							bool flag117 = constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode(""));
							if (flag117)
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							bool flag118 = constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode(""));
							if (flag118)
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							bool flag119 = constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode(""));
							if (flag119)
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							bool flag120 = constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode(""));
							if (flag120)
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							bool flag121 = constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode(""));
							if (flag121)
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							bool flag122 = constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode(""));
							if (flag122)
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							bool flag123 = constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode(""));
							if (flag123)
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							bool flag124 = constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode(""));
							if (flag124)
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
							bool flag125 = constructionDef.GroupName.ToLower().Equals(StringDecoder.Decode(""));
							if (flag125)
							{
								constructionDef.GroupName = StringDecoder.Decode("");
							}
						}
					}
				}
			}
			return definitions;
		}
	}
}
