/*
 * A content-serialized sound event made of an ID, an optional loop name, and intro and shuffle
 * name lists. The lists start empty, so they are non-null when the content omits them.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary
{
    public sealed class SFXEventDef
    {
        public string ID;

        [ContentSerializer(Optional=true)]
        public string Loop;
        [ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "Intro")]
        public List<string> IntroList = new List<string>();
        [ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "Shuffle")]
        public List<string> ShuffeList = new List<string>();

        public SFXEventDef()
        {
        }

    }
}
