/*
 * Builds the uniform equipment rules from uniform definition data. A read call replaces every
 * collection from one definitions object, and later add calls fold mod definitions into those
 * collections. Per-item material lists and the any-weapon option lists are combined by Merge,
 * which keeps the existing order and slots new entries in next to the entries they came before in
 * the incoming list. Whether a weapon is two-handed is read from the game's item definitions, not
 * from the uniform data, and the Is* queries check membership in the resulting sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using System.IO;

namespace Game
{
    public sealed class UniformSettings
    {
        /// <summary>
        /// These fields stay null until ReadDefsVanilla or ReadDefsMod runs, so AddDefsMod depends
        /// on one of them having run first.
        /// </summary>
        List<GameLibrary.UniformSettings.Uniform> m_DefaultUniforms;
        /// <summary>
        /// Maps an item ID to an ordered list of material IDs; an item named in several material
        /// groups gets one list merged from all of them.
        /// </summary>
        Dictionary<string, List<string>> m_AllowedMaterialsPerItemIDs;
        HashSet<string> m_AllWeapons;
        /// <summary>
        /// Subset of m_AllWeapons, but specific two-handed weapons.
        /// </summary>
        HashSet<string> m_TwoHandedMeleeWeapons;
        HashSet<string> m_Shield;
        HashSet<string> m_Armor;
        /// <summary>
        /// Each inner list is one set of alternatives, and AddDefCommon merges lists by their
        /// index, so entries at the same position in different files are combined.
        /// </summary>
        List<List<string>> m_Any1HWeapon;
        List<List<string>> m_Any2HWeapon;

        public UniformSettings()
        {
        }

        public List<GameLibrary.UniformSettings.Uniform> DefaultUniforms
        {
            get
            {
                return m_DefaultUniforms;
            }
        }

        public Dictionary<string, List<string>> AllowedMaterialsPerItemIDs
        {
            get
            {
                return m_AllowedMaterialsPerItemIDs;
            }
        }

        public HashSet<string> AllWeapons
        {
            get
            {
                return m_AllWeapons;
            }
        }

        public HashSet<string> Armor
        {
            get
            {
                return m_Armor;
            }
        }

        public List<List<string>> Any1HWeapon
        {
            get {
                return m_Any1HWeapon;
            }
        }

        public List<List<string>> Any2HWeapon
        {
            get {
                return m_Any2HWeapon;
            }
        }

        /// Reads and ASSIGNS, so always read from vanilla first. USE WITH CAUTION!
        public void ReadDefsVanilla(string path)
        {
            ReadDefCommon( GnomanEmpire.Instance.Content.Load<GameLibrary.UniformSettings>( path ) );
        }

        public void ReadDefsMod(string path)
        {
            // Like ReadDefsVanilla, this replaces every collection, but it parses the XML file at
            // path directly instead of loading through the content manager.
            ReadDefCommon( GameLibrary.UniformSettings.ParseXML( path ) );
        }

        public void AddDefsMod(string path, StringBuilder log)
        {
            // A missing file is skipped without any error, and nothing is written to the log.
            if ( File.Exists( path ) ) {
                log.AppendLine( string.Format( "Parsing uniform defs file {0}...", path ) );
                AddDefCommon( GameLibrary.UniformSettings.ParseXML( path ) );
            }
        }

        private void ReadDefCommon( GameLibrary.UniformSettings defs ){
            // A new list is made so that uniforms added later do not change the list held by defs.
            m_DefaultUniforms = new List<GameLibrary.UniformSettings.Uniform>( defs.DefaultUniforms );

            m_AllowedMaterialsPerItemIDs = new Dictionary<string, List<string>>();

            foreach( var grp in defs.MaterialGroups ) {
                foreach( var itemID in grp.ItemIDs ) {
                    List<string> l;
                    if( m_AllowedMaterialsPerItemIDs.TryGetValue( itemID, out l ) ) {
                        Merge( ref l, grp.OrderedMaterialIDs );
                    }
                    else {
                        m_AllowedMaterialsPerItemIDs.Add( itemID, new List<string>( grp.OrderedMaterialIDs ) );
                    }
                }
            }

            m_AllWeapons = new HashSet<string>( defs.Weapons );

            // Rebuilt from scratch by looking up each weapon ID in the game's item definitions, so
            // every listed weapon needs an item definition by the time this runs.
            m_TwoHandedMeleeWeapons = new HashSet<string>();
            var itemDefs = GnomanEmpire.Instance.GameDefs;
            foreach( var item in m_AllWeapons ) {
                if( itemDefs.ItemDef( item ).TwoHanded ) {
                    m_TwoHandedMeleeWeapons.Add( item );
                }
            }

            m_Shield = new HashSet<string>( defs.Shield );
            m_Armor = new HashSet<string>( defs.Armor );

            m_Any1HWeapon = new List<List<string>>( defs.Any1HWeapon );
            m_Any2HWeapon = new List<List<string>>( defs.Any2HWeapon );
        }


        private void AddDefCommon( GameLibrary.UniformSettings defs )
        {
            // Unlike above, we need to check if the uniforms have a custom entry in global uniforms first.
            foreach( var uni in defs.DefaultUniforms ) {
                // Uniforms are matched by Name only: a mod uniform whose name already exists is
                // dropped, and the existing entry is kept unchanged.
                bool found = false;
                foreach( var a in m_DefaultUniforms ) {
                    if( uni.Name == a.Name ) { // custom uniform is already in global defs?
                        found = true;
                        break; // stop this inner loop and go to the next sub-uniform to look up
                    }
                }
                if( !found )
                    m_DefaultUniforms.Add( uni );
            }

            foreach( var grp in defs.MaterialGroups ) {
                foreach( var itemID in grp.ItemIDs ) {
                    List<string> l;
                    if( m_AllowedMaterialsPerItemIDs.TryGetValue( itemID, out l ) ) {
                        Merge( ref l, grp.OrderedMaterialIDs );
                    }
                    else {
                        m_AllowedMaterialsPerItemIDs.Add( itemID, new List<string>( grp.OrderedMaterialIDs ) );
                    }
                }
            }

            var itemDefs = GnomanEmpire.Instance.GameDefs;
            foreach( var weapon in defs.Weapons ) {
                m_AllWeapons.Add( weapon );
                if( itemDefs.ItemDef( weapon ).TwoHanded ) {
                    m_TwoHandedMeleeWeapons.Add( weapon );
                }
            }
            foreach( var shield in defs.Shield ) {
                m_Shield.Add( shield );
            }
            foreach( var armor in defs.Armor ) {
                m_Armor.Add( armor );
            }

            // For example, with 2 existing lists and 3 in defs, indexes 0 and 1 are merged in
            // place and index 2 is appended as it is.
            for( int i = 0; i < defs.Any1HWeapon.Count; ++i ){
                if( i >= m_Any1HWeapon.Count )
                    m_Any1HWeapon.Add( defs.Any1HWeapon[i] );
                else {
                    var l = m_Any1HWeapon[i];
                    Merge( ref l, defs.Any1HWeapon[i] );
                }
            }

            for( int i = 0; i < defs.Any2HWeapon.Count; ++i ){
                if( i >= m_Any2HWeapon.Count )
                    m_Any2HWeapon.Add( defs.Any2HWeapon[i] );
                else {
                    var l = m_Any2HWeapon[i];
                    Merge( ref l, defs.Any2HWeapon[i] );
                }
            }
        }

        /// <summary>
        /// Changes a in place. With a = [iron, gold] and b = [copper, iron, silver], copper is
        /// buffered and then inserted before iron, and silver is appended at the end, giving
        /// [copper, iron, gold, silver].
        /// </summary>
        private void Merge( ref List<string> a, List<string> b )
        {
            //remove duplicates from a list
            List<string> buffer = new List<string>();
            foreach( var itemb in b ) { //we want to follow order in B
                int index = a.IndexOf( itemb );
                if( index == -1 ) { //not found so we add it to a at the end of the buffer
                    buffer.Add( itemb ); //we will add those all when a value has been found in a or we run out of matches in b
                    continue;
                }
                // Inserting at the matched index puts the buffered items directly before that
                // item, so they keep the same place relative to it that they had in b.
                a.InsertRange( index, buffer ); //we will add those in order in a
                buffer.Clear();
            }

            a.AddRange( buffer ); //append remaining buffer
        }

        public bool IsWeapon( string itemID )
        {
            // The pickaxe and broadaxe tools count as weapons even when the uniform data does not
            // list them.
            return m_AllWeapons.Contains( itemID ) || ( itemID == "base.item_tool_pickaxe" ) || ( itemID == "base.item_tool_broadaxe" );
        }

        public bool Is2HWeapon( string itemID )
        {
            // The broadaxe counts as two-handed whatever its item definition says.
            return m_TwoHandedMeleeWeapons.Contains( itemID ) || ( itemID == "base.item_tool_broadaxe" );
        }

        public bool IsShield( string itemID ) {
            return m_Shield.Contains( itemID );
        }

        public bool IsArmor( string itemID ) {
            return m_Armor.Contains(itemID);
        }
    }
}
