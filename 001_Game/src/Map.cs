/*
 * Holds the 3D grid of map cells and generates, saves, edits and draws it; level 0 is the top and
 * larger levels lie deeper. After CreateMap allocates the grid, generation samples a LibNoise
 * module tree per cell, lays plant clusters and minerals, then builds the nav graph, with random
 * choices drawn from one Random seeded by the world seed. RemoveWall and RemoveFloor keep the nav
 * graph, Outside and IsVisible flags, neighbours and light sources in step. Drawing runs up to
 * four parallel RenderTask jobs that mark cells HasBeenDrawn, sorts their positions by rank, and
 * DrawMapCell clears each flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using GameLibrary;

namespace Game
{
    public sealed partial class Map
    {
        /// <summary>Material argument that asks for a guess (AIDirector.GuessMaterial).</summary>
        public const string NO_MATERIAL = "MATERIALID_NONE";
        /// <summary>Material filter that takes every material.</summary>
        public const string ANY = "Any";
        /// <summary>A trough's food material (and a build component's) that accepts every material: the stock's wildcard.</summary>
        public const string MatStone = ANY;
        public const string kDefaultFloor = GameConstants.MaterialNone;
        public const uint NO_GUID = GameConstants.INVALID_ENTITY_ID;
        /// <summary>First save version that holds the smelter's auto-smelt flag.</summary>
        public const uint SERIALIZATION_MILESTONE_1_3_STARTING_AT_BUG = 4250;

        /// <summary>
        /// Source of the texture that every sprite in this class is drawn from; source rectangles
        /// and offsets come from the game definitions, the pixels from mTileSet.mTexture.
        /// </summary>
        private TileSet mTileSet;

        /// <summary>
        /// Grid size in cells: width is the column count, height the row count, depth the level
        /// count. These are public fields that RenderTask reads directly, and CreateMap or the
        /// loading constructor overwrite them; mLevels must match them, because InBounds checks
        /// only these numbers before GetCell indexes the arrays.
        /// </summary>
        public int mMapWidth;
        public int mMapHeight;
        public int mMapDepth;

        /// <summary>
        /// Set from the world options by PreviewMap and GenerateMap, written by Serialize, and used
        /// to seed mRand for generation.
        /// </summary>
        private uint mWorldSeed;


        /// <summary>
        /// Cells indexed as mLevels[level][row][col], level first. It stays null after the first
        /// constructor until CreateMap runs, and DeleteMap sets it back to null.
        /// </summary>
        private MapCell[][][] mLevels;
        /// <summary>
        /// Fraction of cells NoiseTool has filled so far, from just above 0 up to 1; on a 128 by
        /// 128 by 40 map each cell adds 1/655360.
        /// </summary>
        private float mCreatePercent;

        /// <summary>
        /// Set to 0 by CreateMap; otherwise this class only reads it from a save and writes it
        /// back.
        /// </summary>
        private int mSurfaceLevel;

        /// <summary>
        /// Material property table loaded from the "MaterialProperties" content asset in both
        /// constructors.
        /// </summary>
        private MaterialProperty[] mTerrainProperties;

        /// <summary>
        /// Built from the finished cells at the end of GenerateMap or read from a save, and updated
        /// by the wall and floor editing methods below.
        /// </summary>
        private NavGraph mNavGraph;

        /// <summary>
        /// Every generation step draws from this stream in a fixed order, so the same seed gives
        /// the same map only as long as no call to it is added, removed or reordered anywhere along
        /// the generation path.
        /// </summary>
        private Random mRand;

        /// <summary>
        /// Render toggles flipped by Update from keyboard actions. Both constructors reset them to
        /// the same defaults and Serialize does not write them, so they are not kept in a save.
        /// </summary>
        private bool mHalfWalls;
        private bool mShowAxles;
        private bool mShowDarkness;


        /// <summary>
        /// When true, hidden non-air cells stop the view traces in RenderTask, and DrawMapCell
        /// draws the floor and wall of hidden cells instead of skipping them.
        /// </summary>
        private bool mOpaqueHiddenBlocks;

        public bool ShowAllTiles = false;
        public bool DrawEntireNavGraph = false;
        public bool DrawNavGraphAtCursor = false;
        public bool DrawNavHoles = false;

        /// <summary>
        /// Creates an empty 128 by 128 by 40 map with no cells allocated. CreateMap must run before
        /// PreviewMap or GenerateMap, because NoiseTool writes straight into mLevels.
        /// </summary>
        public Map(TileSet tileSet)
        {
            mTileSet = tileSet;
            mTerrainProperties = GnomanEmpire.Instance.Content.Load<MaterialProperty[]>("MaterialProperties");

            mMapWidth = 128;
            mMapHeight = 128;
            mMapDepth = 40;

            mWorldSeed = 0;

            mRand = new Random();

            mHalfWalls = false;

            mShowAxles = false;

            mShowDarkness = true;

            mOpaqueHiddenBlocks = true;
        }

        /// <summary>
        /// Reads a map in exactly the order Serialize writes it: three sizes, the seed, every cell
        /// level by level, row by row, column by column, then the surface level, then the nav
        /// graph. A change to either side has to be mirrored on the other.
        /// </summary>
        public Map(TileSet tileSet, BinaryReader reader)
        {
            mTileSet = tileSet;
            mTerrainProperties = GnomanEmpire.Instance.Content.Load<MaterialProperty[]>("MaterialProperties");

            mMapWidth = reader.ReadInt32();
            mMapHeight = reader.ReadInt32();
            mMapDepth = reader.ReadInt32();

            mWorldSeed = reader.ReadUInt32();

            // Each jagged row is allocated just before its cells are read, so the stream must hold
            // exactly depth times height times width cells; for 128 by 128 by 40 that is 655360
            // cell reads.
            mLevels = new MapCell[mMapDepth][][];
            for (int lDepth = 0; lDepth < mMapDepth; lDepth++)
            {
                mLevels[lDepth] = new MapCell[mMapHeight][];
                for (int lRow = 0; lRow < mMapHeight; lRow++)
                {
                    mLevels[lDepth][lRow] = new MapCell[mMapWidth];
                    for (int lCol = 0; lCol < mMapWidth; lCol++)
                    {
                        mLevels[lDepth][lRow][lCol] = new MapCell(reader);
                    }
                }
            }

            mSurfaceLevel = reader.ReadInt32();

            // The nav graph is read after every cell and is handed this map with its cells already
            // loaded.
            mNavGraph = new NavGraph(reader, this);

            // Seeded from the game's global Random rather than the saved world seed, so any later
            // use of mRand on a loaded map does not repeat what a fresh generation would produce.
            mRand = new Random(GnomanEmpire.Instance.Rand.Next());

            mHalfWalls = false;

            mShowAxles = false;

            mShowDarkness = true;

            mOpaqueHiddenBlocks = true;

        }

        public TileSet TileSet
        {
            get { return mTileSet; }
            set { mTileSet = value; }
        }

        public int MapWidth
        {
            get { return mMapWidth; }
        }
        public int MapHeight
        {
            get { return mMapHeight; }
        }
        public int MapDepth
        {
            get { return mMapDepth; }
        }

        public uint WorldSeed
        {
            get { return mWorldSeed; }
        }

        /// <summary>
        /// Returns the live jagged array, not a copy, so callers can read and replace cells
        /// directly.
        /// </summary>
        public MapCell[][][] Levels
        {
            get { return mLevels; }
        }

        public float CreatePercent
        {
            get { return mCreatePercent; }
        }

        public int SurfaceLevel
        {
            get { return mSurfaceLevel; }
        }


        public MaterialProperty[] TerrainProperties
        {
            get { return mTerrainProperties; }
            set { mTerrainProperties = value; }
        }

        public NavGraph NavGraph
        {
            get { return mNavGraph; }
            set { mNavGraph = value; }
        }

        public bool HalfWalls
        {
            get { return mHalfWalls; }
        }

        public bool OpaqueHiddenBlocks
        {
            get { return mOpaqueHiddenBlocks; }
        }

        public bool ShowAxles
        {
            get { return mShowAxles; }
        }
        public bool ShowDarkness
        {
            get { return mShowDarkness; }
        }

        /// <summary>
        /// Writes the map in the order the loading constructor reads it. The nav graph's node
        /// dictionary is replaced with an empty one and node ids are reset before any cell is
        /// written, and the nav graph itself is written last, after the surface level.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(mMapWidth);
            writer.Write(mMapHeight);
            writer.Write(mMapDepth);

            writer.Write(mWorldSeed);

            mNavGraph.Nodes = new Dictionary<uint,NavGraphNode>();
            NavGraphNode.ResetGUIDs();

            for (int lDepth = 0; lDepth < mMapDepth; lDepth++)
            {
                for (int lRow = 0; lRow < mMapHeight; lRow++)
                {
                    for (int lCol = 0; lCol < mMapWidth; lCol++)
                    {
                        mLevels[lDepth][lRow][lCol].Serialize(writer);
                    }
                }
            }

            writer.Write(mSurfaceLevel);

            mNavGraph.Serialize(writer);
        }

        /// <summary>
        /// Allocates an empty grid of the given size: every MapCell slot is null until NoiseTool or
        /// a caller fills it, and the surface level resets to 0. Any previous grid is dropped, not
        /// resized.
        /// </summary>
        public void CreateMap(int width, int height, int depth)
        {
            mMapWidth = width;
            mMapHeight = height;
            mMapDepth = depth;

            mLevels = new MapCell[mMapDepth][][];
            for (int lDepth = 0; lDepth < mMapDepth; lDepth++)
            {
                mLevels[lDepth] = new MapCell[mMapHeight][];
                for (int lRow = 0; lRow < mMapHeight; lRow++)
                {
                    mLevels[lDepth][lRow] = new MapCell[mMapWidth];
                }
            }
            mSurfaceLevel = 0;
        }

        /// <summary>
        /// After this, GetCell must not be called until CreateMap runs again: InBounds checks only
        /// the size fields, so indexing the null grid throws.
        /// </summary>
        public void DeleteMap()
        {
            mLevels = null;
        }

        /// <summary>
        /// Builds a terrain-only preview: seeds mRand from the world seed, centres the camera,
        /// fills the grid from the noise tree and lays plants, without minerals or a nav graph.
        /// xyScale multiplies the horizontal sampling step, so with 2 each column moves two noise
        /// units and the preview covers twice the area around the centre.
        /// </summary>
        public void PreviewMap(CreateWorldOptions worldOptions, int xyScale = 1)
        {
            mWorldSeed = worldOptions.Seed;
            // The unsigned seed is reinterpreted as a signed int, so seed 3000000000 seeds Random
            // with -1294967296; equal seeds always give equal call sequences.
            mRand = new Random((int)mWorldSeed);

            // Position camera
            CenterCamera();

            CreateAshMap(worldOptions, xyScale);

            LayForestAndClearings();

            // Refreshes the camera once with zero elapsed time after CenterCamera changed its
            // position and zoom.
            GnomanEmpire.Instance.Camera.Update(0.0f);
        }

        /// <summary>
        /// Full generation. The step order matters: each step consumes values from mRand in turn
        /// and later steps work on the cells earlier ones produced. The grid must already be
        /// allocated by CreateMap, and the nav graph is built last from the finished cells.
        /// </summary>
        public void GenerateMap(CreateWorldOptions worldOptions)
        {
            mWorldSeed = worldOptions.Seed;
            mRand = new Random((int)mWorldSeed);

            CreateAshMap(worldOptions);
            LayForestAndClearings();
            LayCaves(worldOptions);
            AddStars();

            mNavGraph = new NavGraph(this);
        }

        /// <summary>
        /// Builds a LibNoise module tree whose output at a point is a material index rather than a
        /// height: Const modules hold material indices and Select and Turbulence operators choose
        /// among them, then the root goes to NoiseTool. Modules seeded with mRand.Next vary with
        /// the world seed, while the hill modules use a literal seed of 0.
        /// </summary>
        private void CreateAshMap(CreateWorldOptions options, int xyScale = 1)
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            TerrainSettings mapGenSettings = gameDefs.TerrainSettings;

            LibNoise.Xna.Generator.Const air = new LibNoise.Xna.Generator.Const(gameDefs.IndexOfMaterial(mapGenSettings.AirMaterialID));

            LibNoise.Xna.Generator.Const dirt = new LibNoise.Xna.Generator.Const(gameDefs.IndexOfMaterial(mapGenSettings.DirtMaterialID));
            LibNoise.Xna.Generator.Const water = new LibNoise.Xna.Generator.Const(gameDefs.IndexOfMaterial(mapGenSettings.WaterMaterialID));
            LibNoise.Xna.Generator.Const clay = new LibNoise.Xna.Generator.Const(gameDefs.IndexOfMaterial(mapGenSettings.ClayMaterialID));

            // One constant per configured stone material, in the order the terrain settings list
            // them; mRand picks among them by index below, so at least one stone material must be
            // configured or indexing stones fails.
            LibNoise.Xna.Generator.Const[] stones = new LibNoise.Xna.Generator.Const[mapGenSettings.StoneMaterialIDs.Count];
            for (int i = 0; i < stones.Length; i++)
            {
                stones[i] = new LibNoise.Xna.Generator.Const(gameDefs.IndexOfMaterial(mapGenSettings.StoneMaterialIDs[i]));
            }


            // Create combination of ground and underground.
            LibNoise.Xna.Generator.Gradient gradient1 = new LibNoise.Xna.Generator.Gradient(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, mMapDepth));
            // A vertical gradient across the map depth shifted down by 0.5, wrapped in a Cache
            // because several Selects below use it as their controller and would otherwise
            // evaluate it again for the same point.
            LibNoise.Xna.Operator.ScaleBias translate1 = new LibNoise.Xna.Operator.ScaleBias(1, -0.5, gradient1);
            LibNoise.Xna.Operator.Cache cache1 = new LibNoise.Xna.Operator.Cache(translate1);



            // First 10 stone through different depths
            const int numInitialPairs = 10;
            LibNoise.Xna.Operator.Select[] initial = new LibNoise.Xna.Operator.Select[numInitialPairs];

            // Stone layers start at 30 percent of the map depth and the thresholds step evenly
            // towards zero: with depth 40 the first threshold is 12 and each layer is 1.2 lower,
            // so the ten thresholds run 12, 10.8, 9.6 and on down to 1.2.
            float currentDepth1 = mMapDepth * 0.3f;

            float depthPerLayer = currentDepth1 / numInitialPairs;

            // The first Select picks between two random stones and each later Select wraps the
            // previous one with one more random stone, so the chain makes eleven mRand.Next calls
            // and initial[9] is the root of the whole stone stack.
            initial[0] = new LibNoise.Xna.Operator.Select(currentDepth1, 0.1, 0, stones[mRand.Next(stones.Length)], stones[mRand.Next(stones.Length)], cache1);


            for (int i = 1; i < initial.Length; i++)
            {
                currentDepth1 -= depthPerLayer;
                initial[i] = new LibNoise.Xna.Operator.Select(currentDepth1, 0.1, 0, stones[mRand.Next(stones.Length)], initial[i - 1], cache1);
            }



            // Then some rigged multifractals to create variation
            LibNoise.Xna.Generator.RiggedMultifractal riggedMultifractal1 = new LibNoise.Xna.Generator.RiggedMultifractal(0, 0.0003, 11, mRand.Next(), LibNoise.Xna.QualityMode.High);
            // Two rigged multifractals at very low frequencies choose the soil: the first picks
            // dirt or clay, the second wraps that choice with water. ScaleBias with scale 1 and
            // bias 0 passes each fractal through unchanged.
            LibNoise.Xna.Operator.ScaleBias multiScale1 = new LibNoise.Xna.Operator.ScaleBias(1, 0, riggedMultifractal1);
            LibNoise.Xna.Operator.Select multiSelect1 = new LibNoise.Xna.Operator.Select(0, 0.995, 0, dirt, clay, multiScale1);



            LibNoise.Xna.Generator.RiggedMultifractal riggedMultifractal2 = new LibNoise.Xna.Generator.RiggedMultifractal(0, 0.0009, 7, mRand.Next(), LibNoise.Xna.QualityMode.High);
            LibNoise.Xna.Operator.ScaleBias multiScale2 = new LibNoise.Xna.Operator.ScaleBias(1, 0, riggedMultifractal2);
            LibNoise.Xna.Operator.Select multiSelect2 = new LibNoise.Xna.Operator.Select(0, 0.995, 0, multiSelect1, water, multiScale2);

            // The depth gradient controls both remaining choices, soil mix or stone stack, then
            // air or whatever lies beneath, so which of air, soil or stone comes out depends on
            // where the point sits along the gradient.
            LibNoise.Xna.Operator.Select multiSelect3 = new LibNoise.Xna.Operator.Select(0, 0, 0, multiSelect2, initial[initial.Length - 1], cache1);

            LibNoise.Xna.Operator.Select finalLayer = new LibNoise.Xna.Operator.Select(0.99, 0, 0, air, multiSelect3, cache1);








            // Ground relief: Perlin noise with the option's frequency and octave count, lacunarity
            // 2 and persistence 0.5, its z input scaled by 20, cached and multiplied by itself so
            // the value is never negative. That product and GroundHeight go to a Turbulence
            // operator wrapping finalLayer, which distorts the layered materials with the ground
            // noise.
            LibNoise.Xna.Generator.Perlin perlin = new LibNoise.Xna.Generator.Perlin(options.GroundFrequency, 2.0, 0.5, options.GroundOctave, mRand.Next(), LibNoise.Xna.QualityMode.High);
            LibNoise.Xna.Operator.Scale xyPerlinScale = new LibNoise.Xna.Operator.Scale(1, 1, 20, perlin);
            LibNoise.Xna.Operator.Cache perlinCache1 = new LibNoise.Xna.Operator.Cache(xyPerlinScale);
            LibNoise.Xna.Operator.Multiply multiply1 = new LibNoise.Xna.Operator.Multiply(perlinCache1, perlinCache1);
            LibNoise.Xna.Operator.Turbulence turbulence1 = new LibNoise.Xna.Operator.Turbulence(null, null, multiply1, 1.0, 1.0, options.GroundHeight, finalLayer);




            // Add dips and hills.
            LibNoise.Xna.Generator.RiggedMultifractal multifractalHillGradient = new LibNoise.Xna.Generator.RiggedMultifractal(0, 0.0008, 3, 0, LibNoise.Xna.QualityMode.High);
            // Each hill multifractal becomes a two-valued mask through a Select between Const
            // modules, one mask giving 1 or 0 and the other 4 or 2; their product times the depth
            // gradient is 0, or the gradient times 2 or 4.
            LibNoise.Xna.Operator.Select selectHillGradient = new LibNoise.Xna.Operator.Select(0, 0.5, 1, new LibNoise.Xna.Generator.Const(1.0), new LibNoise.Xna.Generator.Const(0.0), multifractalHillGradient);

            LibNoise.Xna.Generator.RiggedMultifractal multifractalHillBase = new LibNoise.Xna.Generator.RiggedMultifractal(0, 0.002, 3, 0, LibNoise.Xna.QualityMode.High);
            LibNoise.Xna.Operator.Select selectHillBase1 = new LibNoise.Xna.Operator.Select(0, 0.5, 1, new LibNoise.Xna.Generator.Const(4.0), new LibNoise.Xna.Generator.Const(2.0), multifractalHillBase);

            LibNoise.Xna.Operator.Multiply multiplySelect = new LibNoise.Xna.Operator.Multiply(selectHillGradient, selectHillBase1);

            LibNoise.Xna.Operator.Multiply multiplySelectGradient = new LibNoise.Xna.Operator.Multiply(multiplySelect, cache1);

            LibNoise.Xna.Generator.Perlin perlinGater = new LibNoise.Xna.Generator.Perlin(1, 1, 1, 1, 0, LibNoise.Xna.QualityMode.High);

            LibNoise.Xna.Generator.Perlin perlinTurbBand = new LibNoise.Xna.Generator.Perlin(1, 1, 1, 1, 0, LibNoise.Xna.QualityMode.High);

            LibNoise.Xna.Generator.Perlin perlinTurb = new LibNoise.Xna.Generator.Perlin(0.01, 1, 1, 1, 0, LibNoise.Xna.QualityMode.High);

            // The masked gradient is perturbed by a Turbulence operator driven by three fixed-seed
            // Perlin modules, scaled by 10, and used as the controller of the last Select, which
            // returns air or the turbulent terrain depending on that value.
            LibNoise.Xna.Operator.Turbulence turbulenceHill = new LibNoise.Xna.Operator.Turbulence(perlinGater, perlinTurbBand, perlinTurb ,0.02, 1, 0.004, multiplySelectGradient);

            LibNoise.Xna.Operator.ScaleBias scaleHill = new LibNoise.Xna.Operator.ScaleBias(10f, 0f, turbulenceHill);

            LibNoise.Xna.Operator.Select selectHill = new LibNoise.Xna.Operator.Select(0, 1, 0, air, turbulence1, scaleHill);

            // Fills the grid from the finished tree; xyScale becomes the level-of-detail factor
            // for horizontal sampling.
            NoiseTool(selectHill, options, xyScale);
        }

        /// <summary>
        /// Samples the module once per cell in level, row, column order, storing a fresh air cell
        /// and then applying the sampled material index through SetWallFloor. Each level is
        /// finished before the next, so the cell above is final when a cell is processed, which the
        /// water, mud and Outside rules below rely on. Afterwards visibility is flooded from the
        /// first Outside cell found.
        /// </summary>
        private void NoiseTool(LibNoise.Xna.ModuleBase module, CreateWorldOptions worldOptions, int LOD)
        {
            // Map to center around the origin. Offset here rescales to make it fit map width/height
            int offsetX = (mMapWidth / 2) - worldOptions.OffsetX;
            // The world offsets shift the sampled area: with width 128 and OffsetX 0, offsetX is
            // 64, so column 0 samples x = -64 times LOD and column 64 samples x = 0.
            int offsetY = (mMapHeight / 2) - worldOptions.OffsetY;

            float totalCells = (mMapDepth * mMapHeight * mMapWidth);
            float count = 0;

            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            TerrainSettings mapGenSettings = gameDefs.TerrainSettings;

            string air = mapGenSettings.AirMaterialID;
            string water = mapGenSettings.WaterMaterialID;
            string lava = mapGenSettings.LavaMaterialID;

            int airInt = gameDefs.IndexOfMaterial(air);
            int waterInt = gameDefs.IndexOfMaterial(water);
            int stoneInt = gameDefs.IndexOfMaterial(mapGenSettings.DirtMaterialID);
            // Index of the material grass grows on; level-0 cells whose sample equals it get a
            // Grass entity. stoneInt holds the dirt material's index.
            int grassInt = gameDefs.IndexOfMaterial(gameDefs.GrassSettings.GrownOnMaterialID);

            // Fill the map with tiles
            for (int lDepth = 0; lDepth < mMapDepth; lDepth++)
            {
                for (int lRow = 0; lRow < mMapHeight; lRow++)
                {
                    for (int lCol = 0; lCol < mMapWidth; lCol++)
                    {
                        // Pre-increment makes the value positive from the first cell and exactly 1
                        // on the last.
                        mCreatePercent = ++count / totalCells;

                        // The cell is stored before sampling so GetCell finds it for the rest of
                        // this iteration.
                        MapCell mapSource = new MapCell(air);

                        mLevels[lDepth][lRow][lCol] = mapSource;

                        // The already finished cell one level up; null on level 0.
                        MapCell mapAbove = GetCell(lDepth - 1, lRow, lCol);

                        // Only x and y are scaled by LOD; z is the level index itself. The float
                        // noise value is truncated to an int material index, so 3.9 becomes 3.
                        float element = (float)module.GetValue(LOD * ((float)lCol - offsetX), LOD * ((float)lRow - offsetY), (float)lDepth);

                        mapSource.SetWallFloor((int)element);

                        // The top level is given an air wall after the sampled material is
                        // applied.
                        if (lDepth == 0)
                        {
                            mapSource.Wall = airInt;

                            if (element == grassInt)
                            {
                                GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(new Grass(new Vector3(lCol, lRow, lDepth)));
                            }
                        }

                        // Positive samples are handled by depth: water samples are rebuilt near
                        // the bottom levels, other solid samples on the second deepest level
                        // become lava, and any other solid sample gives its material to the floor
                        // of an air cell above.
                        if (element > 0)
                        {
                            if (element == waterInt)
                            {
                                // Water samples are laid out relative to the bottom: with depth
                                // 40, levels 0 to 34 are set to air, level 35 gets a dirt floor
                                // and a quarter-filled Liquid, level 36 a dirt floor and a
                                // half-filled Liquid, level 37 solid dirt with mud placed on level
                                // 36, and levels 38 and 39 solid dirt.
                                if (lDepth < mMapDepth - 5)
                                {
                                    mapSource.SetWallFloor(airInt);
                                }
                                else if (lDepth == mMapDepth - 5)
                                {
                                    mapSource.SetWallFloor(airInt);

                                    mapSource.Floor = stoneInt;

                                    Liquid water2 = new Liquid(new Vector3(lCol, lRow, lDepth), water, 0.25f, Vector3.Zero);
                                    GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(water2);
                                }
                                else if (lDepth == mMapDepth - 4)
                                {
                                    mapSource.SetWallFloor(airInt);

                                    mapSource.Floor = stoneInt;

                                    // Where the cell above already holds liquid, its floor is
                                    // cleared to air and any Mud lying on it is deleted, so no
                                    // floor separates the two liquid levels.
                                    if (mapAbove.Liquid != null)
                                    {
                                        mapAbove.Floor = airInt;
                                        if (mapAbove.EmbeddedFloor is Mud)
                                        {
                                            GnomanEmpire.Instance.EntityManager.DeleteEntityImmediate(mapAbove.EmbeddedFloor);
                                        }
                                    }

                                    Liquid water1 = new Liquid(new Vector3(lCol, lRow, lDepth), water, 0.5f, Vector3.Zero);
                                    GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(water1);
                                }
                                else if (lDepth == mMapDepth - 3)
                                {
                                    mapSource.SetWallFloor(stoneInt);
                                    AddMud(lCol, lRow, lDepth - 1);
                                }
                                else
                                {
                                    mapSource.SetWallFloor(stoneInt);
                                }
                            }
                            else if (lDepth == mMapDepth - 2)
                            {
                                // A non-water solid sample on the second deepest level, level 38
                                // of 40, is replaced by air holding a full Liquid of the lava
                                // material.
                                mapSource.SetWallFloor(airInt);

                                Liquid freeWater = new Liquid(new Vector3(lCol, lRow, lDepth), lava, 1f, Vector3.Zero);

                                GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(freeWater);
                            }
                            else if (mapAbove != null)
                            {
                                // A solid sample under an air cell becomes that cell's floor, and
                                // mud is added there unless something already lies on that floor.
                                if (mapAbove.IsAir())
                                {
                                    mapAbove.Floor = (int)element;
                                    AddMud(lCol, lRow, lDepth - 1);
                                }
                            }
                        }
                        else if (lDepth >= 4)
                        {
                            // Non-positive samples from level 4 down are filled with a full Liquid
                            // of the lava material; levels 0 to 3 keep what was sampled.
                            float magma = 1f;

                            Liquid freeWater = new Liquid(new Vector3(lCol, lRow, lDepth), lava, magma, Vector3.Zero);

                            GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(freeWater);
                        }

                        // Outside runs downward from the top: every level-0 cell is outside, and a
                        // deeper cell is outside only while the cell above is air and itself
                        // outside, so the flag stops under the first cell that is not air.
                        if ((mapAbove == null) || ((mapAbove.IsAir()) && mapAbove.Outside))
                        {
                            mapSource.Outside = true;
                        }
                    }
                }
            }

            // Find location of first Outside cell
            for (int lDepth = 0; lDepth < mMapDepth; lDepth++)
            {
                for (int lRow = 0; lRow < mMapHeight; lRow++)
                {
                    for (int lCol = 0; lCol < mMapWidth; lCol++)
                    {
                        MapCell currentCell = this.GetCell(lDepth, lRow, lCol);
                        // Every level-0 cell is outside, so on a non-empty map this is level 0,
                        // row 0, column 0; flooding from that one cell reveals the connected open
                        // region, and the method returns after it.
                        if (currentCell.Outside)
                        {
                            // Set visibility on this and all other cells
                            currentCell.IsVisible = true;
                            // PropagateVisibility never marks its starting cell, hence the
                            // explicit assignment first.
                            PropagateVisibility(lDepth, lRow, lCol, true);
                            return;
                        }
                    }
                }
            }
        }

        private void AddStars()
        {

        }

        /// <summary>
        /// Lays mud on the floor of the cell, unless something already lies on that floor.
        /// </summary>
        private void AddMud(int col, int row, int level)
        {
            if (!GetCell(level, row, col).HasEmbeddedFloor())
            {
                GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(new Mud(new Vector3(col, row, level)));
            }
        }

        /// <summary>
        /// Uniform float in [min, max): NextDouble's [0, 1) range is stretched by max minus min and
        /// shifted by min, so min 2, max 5 and a draw of 0.5 give 3.5.
        /// </summary>
        private float RandomFloat(float min, float max)
        {
            return (float)mRand.NextDouble() * (max - min) + min;
        }

        /// <summary>
        /// Scatters plant clusters: for every tree setting, then every plant setting, a count is
        /// drawn and scaled by the map area, and that many clusters are generated at random columns
        /// and rows on the setting's start level. Each setting gets its own PlantCluster seeded
        /// from mRand.
        /// </summary>
        private void LayForestAndClearings()
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            TerrainSettings mapGenSettings = gameDefs.TerrainSettings;

            // Area of one level in cells; dividing by 1 only makes it a float. For 128 by 128 it
            // is 16384, so a drawn quantity of 2 means 32768 cluster calls.
            float numVeinLayings = (mMapWidth * mMapHeight) / 1f;

            foreach (GameLibrary.TerrainSettings.GrowthSettings forestGrowthSettings in mapGenSettings.Trees)
            {
                // Next's upper bound is exclusive, hence the plus one: MinQuantity 0 and
                // MaxQuantity 2 draw 0, 1 or 2 before scaling. Next throws if MinQuantity exceeds
                // MaxQuantity plus one.
                int forestQuantity = (int)Math.Round((double)(numVeinLayings * mRand.Next(forestGrowthSettings.MinQuantity, forestGrowthSettings.MaxQuantity + 1)));

                PlantCluster forest = new PlantCluster(mRand.Next(), true);

                for (int i = 0; i < forestQuantity; i++)
                {
                    // Column, row and material choice are drawn from mRand once per cluster, so
                    // the cluster count also shifts every random value drawn after it.
                    forest.Generate(new Vector3(mRand.Next(mMapWidth), mRand.Next(mMapHeight), forestGrowthSettings.StartDepth), forestGrowthSettings.MinSize, forestGrowthSettings.MaxSize, forestGrowthSettings.SelectMaterial(mRand));
                }
            }

            foreach (GameLibrary.TerrainSettings.GrowthSettings grassGrowthSettings in mapGenSettings.Plants)
            {
                int grassQuantity = (int)Math.Round((double)(numVeinLayings * mRand.Next(grassGrowthSettings.MinQuantity, grassGrowthSettings.MaxQuantity + 1)));

                PlantCluster grass = new PlantCluster(mRand.Next(), true);

                for (int j = 0; j < grassQuantity; j++)
                {
                    grass.Generate(new Vector3(mRand.Next(mMapWidth), mRand.Next(mMapHeight), grassGrowthSettings.StartDepth), grassGrowthSettings.MinSize, grassGrowthSettings.MaxSize, grassGrowthSettings.SelectMaterial(mRand));
                }
            }
        }

        /// <summary>
        /// Lays minerals: for each mineral setting a count between MinQuantity and MaxQuantity
        /// inclusive is drawn, and each placement picks a random column, row and a level between
        /// StartDepth and EndDepth inclusive. One Vein and one Cluster generator, each seeded once,
        /// serve all settings.
        /// </summary>
        private void LayCaves(CreateWorldOptions worldOptions)
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            TerrainSettings mapGenSettings = gameDefs.TerrainSettings;

            Vein veinLayerGenerator = new Vein(mRand.Next());
            Cluster clusterLayGenerator = new Cluster(mRand.Next());

            foreach (GameLibrary.TerrainSettings.GrowthSettings minerals in mapGenSettings.Minerals)
            {
                int quantity = mRand.Next(minerals.MinQuantity, minerals.MaxQuantity + 1);

                for (int i = 0; i < quantity; i++)
                {
                    Vector3 startPos = new Vector3(mRand.Next(mMapWidth), mRand.Next(mMapHeight), mRand.Next(minerals.StartDepth, minerals.EndDepth + 1));

                    // Only the Cluster and Vein growth types produce anything; a placement of
                    // another type still consumes three random values for its position but no
                    // material choice.
                    if (minerals.Type == GameLibrary.TerrainSettings.GrowthType.Cluster)
                    {
                        clusterLayGenerator.Generate(startPos, minerals.MinSize, minerals.MaxSize, minerals.SelectMaterial(mRand));
                    }
                    else if (minerals.Type == GameLibrary.TerrainSettings.GrowthType.Vein)
                    {
                        veinLayerGenerator.Generate(startPos, minerals.MinSize, minerals.MaxSize, minerals.SelectMaterial(mRand));
                    }
                }
            }
        }

        /// <summary>
        /// Puts the camera over the middle of the map on level 0 with zoom index 16; integer
        /// division means a 127-wide map centres on column 63.
        /// </summary>
        private void CenterCamera()
        {
            Camera gameCamera = GnomanEmpire.Instance.Camera;

            gameCamera.MoveTo(new Vector2(this.mMapWidth / 2, this.mMapHeight / 2));
            gameCamera.Level.Value = 0;
            gameCamera.DesiredZoomIndex = 16;
        }


        /// <summary>
        /// Moves the camera to a map position with acceleration, sets zoom index 16, refreshes it
        /// at once with zero elapsed time, then has the region rebuild its bookmarks.
        /// </summary>
        public void MoveCamera(Vector3 newPos)
        {
            const bool useAccel = true;

            Camera gameCamera = GnomanEmpire.Instance.Camera;
            gameCamera.MoveTo(newPos, useAccel);
            gameCamera.DesiredZoomIndex = 16;
            gameCamera.Update(0.0f);

            GnomanEmpire.Instance.World.Region.InitializeBookmarks();
        }


        /// <summary>
        /// Flips the four render toggles on their keyboard actions, but only while the mouse is not
        /// over the GUI, so a key press while hovering a window leaves them unchanged.
        /// </summary>
        public void Update(float dt)
        {
            InputManager inputManager = GnomanEmpire.Instance.InputManager;

            if (!GnomanEmpire.Instance.GuiManager.MouseOver)
            {
                if (inputManager.IsActionFired(KeyboardActions.ToggleHalfWalls))
                {
                    mHalfWalls = !mHalfWalls;
                }

                if (inputManager.IsActionFired(KeyboardActions.ToggleOpaqueHiddenBlocks))
                {
                    mOpaqueHiddenBlocks = !mOpaqueHiddenBlocks;
                }

                if (inputManager.IsActionFired(KeyboardActions.ToggleAxles))
                {
                    mShowAxles = !mShowAxles;
                }

                if (inputManager.IsActionFired(KeyboardActions.ToggleWorldLighting))
                {
                    mShowDarkness = !mShowDarkness;
                }
            }
        }

        /// <summary>
        /// Collects the cells to draw in parallel and draws them on the calling thread. The
        /// camera's tile range is cut into sections a little over half its size, so each axis
        /// yields at most two sections and the four-slot arrays hold every task: a range 50 wide
        /// gives sections 28 wide starting at Left and Left plus 28.
        /// </summary>
        public void DrawIsometric(SpriteBatch spriteBatch)
        {
            Rectangle renderRange = GnomanEmpire.Instance.Camera.SafeIsometricTileRange();

            Camera camera = GnomanEmpire.Instance.Camera;

            int gameLevel = (int)camera.Level;

            int sectionsX = (int)(renderRange.Width / 2f) + 3;
            int sectionsY = (int)(renderRange.Height / 2f) + 3;

            // create 4 lists for all separate parts
            // task for each part

            RenderTask[] renderTasks = new RenderTask[4];
            Task[] tasks = new Task[4];

            int count = 0;
            for (int y = renderRange.Top; y < renderRange.Bottom; y += sectionsY)
            {
                for (int x = renderRange.Left; x < renderRange.Right; x += sectionsX)
                {
                    renderTasks[count] = new RenderTask(new Rectangle(x, y, sectionsX, sectionsY));
                    tasks[count] = Task.Factory.StartNew(RenderTask.Run, renderTasks[count]);
                    count++;
                }
            }

            // Every task must finish before the lists are read, since each RenderTask fills its
            // own list on a worker thread.
            Task.WaitAll(tasks);
            
            IEnumerable<MapPos> drawnPositions = renderTasks.SelectMany(task => task.drawnPositions);

            // Ascending rank gives the draw order; SpriteBatch calls happen only in this loop,
            // never inside the tasks.
            IOrderedEnumerable<MapPos> result = drawnPositions.OrderBy(mapPos => mapPos.mRank);

            foreach (MapPos mapPos in result)
            {
                // DrawMapCell also clears the HasBeenDrawn flag the tasks set, so the same cell
                // can be collected again next frame.
                DrawMapCell(spriteBatch, (int)mapPos.mPosition.X, (int)mapPos.mPosition.Y, (int)mapPos.mPosition.Z, camera.MapIndexToScreenCoords(mapPos.mPosition));
            }
        }

        /// <summary>
        /// Draws a cell's floor, if it has one, with the sprites listed under its material's
        /// "floor" state, tinted by the cell's light level converted through the material
        /// definition.
        /// </summary>
        private void DrawFloor(SpriteBatch spriteBatch, int col, int row, int level, Vector2 pos)
        {
            MapCell currentCell = this.GetCell(level, row, col);

            string terrainPropertyIndex = currentCell.TerrainPropertyIndex();

            bool iso = true;

            if (iso)
            {
                if (!currentCell.HasFloor())
                {
                    return;
                }
            }

            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;

            TerrainSettings terrainSettings = gameDefs.TerrainSettings;

            GameLibrary.MaterialProperty terrainProperty = gameDefs.MaterialDef(terrainPropertyIndex);

            // The light level was set on the cell by DrawMapCell just before this call.
            Color lightLevel = terrainProperty.ConvertColor(currentCell.LightLevel);

            if ((!currentCell.IsVisible) && mOpaqueHiddenBlocks && !iso)
            {
                GameLibrary.SpriteDef floorDef = gameDefs.SpriteDef(terrainSettings.HiddenCellSpriteID);

                Color hiddenColor = terrainSettings.HiddenCellColor;

                pos.Y += 16.0f;

                spriteBatch.Draw(this.mTileSet.mTexture, pos + floorDef.Offset, floorDef.SourceRectangle, hiddenColor, 
                    0f, new Vector2((int)(floorDef.SourceRectangle.Width * 0.5f), (int)(floorDef.SourceRectangle.Height * 0.5f)), 1.0f, floorDef.SpriteEffect, 0);
            }
            else
            {
                GameLibrary.SpriteDesc[] floorDescArray = terrainSettings.TerrainSprite(terrainPropertyIndex).StateSprites["floor"];

                foreach (GameLibrary.SpriteDesc floorDesc in floorDescArray)
                {
                    GameLibrary.SpriteDef floorDef = gameDefs.SpriteDef(floorDesc.SpriteID);

                    // Each sprite is placed at the screen position plus its own offset, with the
                    // origin at its truncated centre: a 33 by 17 source rectangle is drawn about
                    // (16, 8).
                    spriteBatch.Draw(this.mTileSet.mTexture, pos + floorDef.Offset, floorDef.SourceRectangle, lightLevel, 0f,
                        new Vector2((int)(floorDef.SourceRectangle.Width * 0.5f), (int)(floorDef.SourceRectangle.Height * 0.5f)), 1.0f, floorDef.SpriteEffect, 0);
                }
            }
        }

        /// <summary>
        /// Same steps as DrawFloor for a cell with a wall, using the "wall" state sprites.
        /// </summary>
        private void DrawNaturalWall(SpriteBatch spriteBatch, int col, int row, int level, Vector2 pos)
        {
            MapCell currentCell = this.GetCell(level, row, col);

            string terrainPropertyIndex = currentCell.TerrainPropertyIndex();

            bool iso = true;

            if (iso)
            {
                if (!currentCell.HasWall())
                {
                    return;
                }
            }

            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;

            TerrainSettings terrainSettings = gameDefs.TerrainSettings;

            GameLibrary.MaterialProperty terrainProperty = gameDefs.MaterialDef(terrainPropertyIndex);

            Color lightLevel = terrainProperty.ConvertColor(currentCell.LightLevel);

            if ((!currentCell.IsVisible) && mOpaqueHiddenBlocks && !iso)
            {
                GameLibrary.SpriteDef wallDef = gameDefs.SpriteDef(terrainSettings.HiddenCellSpriteID);

                Color hiddenColor= terrainSettings.HiddenCellColor;

                spriteBatch.Draw(this.mTileSet.mTexture, pos + wallDef.Offset, wallDef.SourceRectangle, hiddenColor, 0f,
                    new Vector2((int)(wallDef.SourceRectangle.Width * 0.5f), (int)(wallDef.SourceRectangle.Height * 0.5f)), 1.0f, wallDef.SpriteEffect, 0);
            }
            else
            {
                GameLibrary.SpriteDesc[] wallDescArray = terrainSettings.TerrainSprite(terrainPropertyIndex).StateSprites["wall"];

                foreach (GameLibrary.SpriteDesc wallDesc in wallDescArray)
                {
                    GameLibrary.SpriteDef wallDef = gameDefs.SpriteDef(wallDesc.SpriteID);

                    spriteBatch.Draw(this.mTileSet.mTexture, pos + wallDef.Offset, wallDef.SourceRectangle, lightLevel, 0f,
                        new Vector2((int)(wallDef.SourceRectangle.Width * 0.5f), (int)(wallDef.SourceRectangle.Height * 0.5f)), 1.0f, wallDef.SpriteEffect, 0);
                }
            }
        }

        /// <summary>
        /// Same as DrawNaturalWall but with the "ramp" state sprites; DrawMapCell picks this one
        /// when half walls are off.
        /// </summary>
        private void DrawRamp(SpriteBatch spriteBatch, int col, int row, int level, Vector2 pos)
        {
            MapCell currentCell = this.GetCell(level, row, col);

            string terrainPropertyIndex = currentCell.TerrainPropertyIndex();

            bool iso = true;

            if (iso)
            {
                if (!currentCell.HasWall())
                {
                    return;
                }
            }

            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;

            TerrainSettings terrainSettings = gameDefs.TerrainSettings;

            GameLibrary.MaterialProperty terrainProperty = gameDefs.MaterialDef(terrainPropertyIndex);

            Color lightLevel = terrainProperty.ConvertColor(currentCell.LightLevel);

            if ((!currentCell.IsVisible) && mOpaqueHiddenBlocks && !iso)
            {
                GameLibrary.SpriteDef wallDef = gameDefs.SpriteDef(terrainSettings.HiddenCellSpriteID);

                Color hiddenColor = terrainSettings.HiddenCellColor;

                spriteBatch.Draw(this.mTileSet.mTexture, pos + wallDef.Offset, wallDef.SourceRectangle, hiddenColor, 0f,
                    new Vector2((int)(wallDef.SourceRectangle.Width * 0.5f), (int)(wallDef.SourceRectangle.Height * 0.5f)), 1.0f, wallDef.SpriteEffect, 0);
            }
            else
            {
                GameLibrary.SpriteDesc[] wallDescArray = terrainSettings.TerrainSprite(terrainPropertyIndex).StateSprites["ramp"];

                foreach (GameLibrary.SpriteDesc wallDesc in wallDescArray)
                {
                    GameLibrary.SpriteDef wallDef = gameDefs.SpriteDef(wallDesc.SpriteID);

                    spriteBatch.Draw(this.mTileSet.mTexture, pos + wallDef.Offset, wallDef.SourceRectangle, lightLevel, 0f,
                        new Vector2((int)(wallDef.SourceRectangle.Width * 0.5f), (int)(wallDef.SourceRectangle.Height * 0.5f)), 1.0f, wallDef.SpriteEffect, 0);
                }
            }
        }


        /// <summary>
        /// Answers from the half-walls toggle alone, ignoring the position: true when half walls
        /// are off. DrawMapCell uses it to choose ramp sprites over wall sprites, and DrawBorders
        /// to lift borders by 16 pixels.
        /// </summary>
        private bool HasAbove(int col, int row, int level)
        {
            if (mHalfWalls)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// With half walls on, reports whether the cell sits beside an open gap: for the west/east
        /// pair, the north/south pair and one diagonal pair, it is true when the first cell is
        /// visible with no floor and the second is missing, hidden or floorless.
        /// </summary>
        private bool HasOpenNeighbour(int col, int row, int level)
        {
            if (!mHalfWalls)
            {
                return false;
            }

            MapCell first = GetCell(level, row, col - 1);
            MapCell second = GetCell(level, row, col + 1);
            if (first != null && first.IsVisible && !first.HasFloor())
            {
                if (second == null || !second.IsVisible || !second.HasFloor())
                {
                    return true;
                }
            }

            first = GetCell(level, row - 1, col);
            second = GetCell(level, row + 1, col);
            if (first != null && first.IsVisible && !first.HasFloor())
            {
                if (second == null || !second.IsVisible || !second.HasFloor())
                {
                    return true;
                }
            }

            first = GetCell(level, row - 1, col - 1);
            second = GetCell(level, row + 1, col + 1);
            if (first != null && first.IsVisible && !first.HasFloor())
            {
                if (second == null || !second.IsVisible || !second.HasFloor())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Draws one collected cell. Null cells are skipped, the drawn flag is cleared for the next
        /// frame, and the light level is set before any floor or wall sprite reads it. Objects are
        /// drawn whether or not the cell is visible.
        /// </summary>
        private void DrawMapCell(SpriteBatch spriteBatch, int col, int row, int level, Vector2 pos)
        {
            MapCell currentCell = this.GetCell(level, row, col);



            if (currentCell == null)
            {
                return;
            }

            currentCell.HasBeenDrawn = false;

            currentCell.SetLightLevel(level);


            if (currentCell.IsVisible)
            {
                bool iso = true;

                bool isWall = HasAbove(col, row, level);

                // An axle shows when no floor covers it or when axles are toggled on; in that case
                // the natural floor and embedded floor are left out so they do not cover it.
                if (currentCell.HasAxle())
                {
                    if ((!currentCell.HasFloor()) || mShowAxles)
                    {
                        currentCell.Axle.Draw(spriteBatch, new Vector3(col, row, level));
                    }
                }

                if (iso)
                {
                    if ((currentCell.HasNaturalFloor()))
                    {
                        if (!mShowAxles || !currentCell.HasAxle())
                            DrawFloor(spriteBatch, col, row, level, pos);
                    }
                }

                if (currentCell.HasNaturalWall())
                {
                    if (currentCell.HasEmbeddedFloor())
                    {
                        if (!ShowAxles || !currentCell.HasAxle())
                            currentCell.EmbeddedFloor.Draw(spriteBatch, new Vector3(col, row, level));
                    }

                    // isWall is true when half walls are off, so that setting draws the ramp
                    // sprites and half walls on draws the wall sprites.
                    if (!isWall)
                    {
                        DrawNaturalWall(spriteBatch, col, row, level, pos);
                    }
                    else if (iso)
                    {
                        DrawRamp(spriteBatch, col, row, level, pos);
                    }
                }
            }
            else if ((mOpaqueHiddenBlocks))
            {
                // Both calls return early when the cell lacks a floor or a wall respectively.
                DrawFloor(spriteBatch, col, row, level, pos);

                DrawNaturalWall(spriteBatch, col, row, level, pos);
            }

            currentCell.DrawObjects(spriteBatch, new Vector3(col, row, level), pos);
        }

        /// <summary>
        /// Draws the left and right edge borders of a tile. With half walls off the border set is
        /// lifted 16 pixels onto the tile above, and the bottom borders move back down by 16 inside
        /// the helpers.
        /// </summary>
        public void DrawBorders(SpriteBatch spriteBatch, int col, int row, int level, Vector2 pos, bool wall)
        {
            bool above = HasAbove(col, row, level);

            if (above)
            {
                // Draw on above tile
                pos.Y -= 16.0f;
            }
            DrawLeftBorders(spriteBatch, col, row, level, pos, wall, above);
            DrawRightBorders(spriteBatch, col, row, level, pos, wall, above);
        }
        /// <summary>
        /// Same as DrawBorders without the 16-pixel lift; the caller supplies the position and
        /// raised flag.
        /// </summary>
        private void DrawBorderHelper(SpriteBatch spriteBatch, int col, int row, int level, Vector2 pos, bool wall, bool above)
        {
            DrawLeftBorders(spriteBatch, col, row, level, pos, wall, above);
            DrawRightBorders(spriteBatch, col, row, level, pos, wall, above);
        }

        /// <summary>
        /// Draws the left-side borders using neighbour directions rotated by the camera. The
        /// top-left border appears when the neighbour is hidden, or, for a wall, when the neighbour
        /// has neither support nor ramp, or, for a floor, when the neighbour is air without a ramp
        /// top; the bottom-left border appears when the side neighbour is hidden or air and the
        /// cell below lacks a visible wall.
        /// </summary>
        private void DrawLeftBorders(SpriteBatch spriteBatch, int col, int row, int level, Vector2 pos, bool wall, bool raised)
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            TerrainSettings tSet = gameDefs.TerrainSettings;
            Camera camera = GnomanEmpire.Instance.Camera;

            Vector2 dirVec = camera.RotateMapVector(new Vector2(0.0f, -1.0f));
            MapCell neighbour = GetCell(level, row + (int)dirVec.Y, col + (int)dirVec.X);
            if (neighbour != null)
            {
                if (!neighbour.IsVisible ||
                    (wall && (!neighbour.HasSupport() && !neighbour.HasRamp())) ||
                    (!wall && neighbour.IsAir() && !neighbour.HasRampTop()))
                {
                    GameLibrary.SpriteDef wallDef = gameDefs.SpriteDef(tSet.TopLeftBorderID);
                    Vector2 offsetAddition = Vector2.Zero;
                    // Unraised walls use the wall variant of the top border; raised floors move it
                    // up another 16 pixels.
                    if (wall && !raised)
                    {
                        wallDef = gameDefs.SpriteDef(tSet.TopLeftWallBorderID);
                    }
                    else if (!wall && raised)
                    {
                        offsetAddition.Y = -16.0f;
                    }

                    spriteBatch.Draw(this.mTileSet.mTexture, pos + wallDef.Offset + offsetAddition, wallDef.SourceRectangle, GameLibrary.SpriteDef.NoTintColor, 0f,
                        new Vector2((int)(wallDef.SourceRectangle.Width * 0.5f), (int)(wallDef.SourceRectangle.Height * 0.5f)), 1.0f, wallDef.SpriteEffect, 0);

                    // The plain left border is added when the neighbour is air or hidden and has
                    // no ramp, lifted 16 pixels when raised.
                    if (neighbour.IsAir() || !neighbour.IsVisible)
                    {
                        // north west check
                        if (!neighbour.HasRamp())
                        {
                            Vector2 otherOffsetAddition = Vector2.Zero;
                            if (raised)
                            {
                                otherOffsetAddition.Y = -16.0f;
                            }
                            wallDef = gameDefs.SpriteDef(tSet.LeftBorderID);
                            spriteBatch.Draw(this.mTileSet.mTexture, pos + wallDef.Offset + otherOffsetAddition, wallDef.SourceRectangle, GameLibrary.SpriteDef.NoTintColor, 0f,
                                new Vector2((int)(wallDef.SourceRectangle.Width * 0.5f), (int)(wallDef.SourceRectangle.Height * 0.5f)), 1.0f, wallDef.SpriteEffect, 0);
                        }
                    }
                    // Unraised walls also get the left wall border on top of the others.
                    if (wall && !raised)
                    {
                        wallDef = gameDefs.SpriteDef(tSet.LeftWallBorderID);
                        spriteBatch.Draw(this.mTileSet.mTexture, pos + wallDef.Offset, wallDef.SourceRectangle, GameLibrary.SpriteDef.NoTintColor, 0f,
                            new Vector2((int)(wallDef.SourceRectangle.Width * 0.5f), (int)(wallDef.SourceRectangle.Height * 0.5f)), 1.0f, wallDef.SpriteEffect, 0);
                    }
                }
            }

            // The cell below is one level deeper; the bottom border needs both it and the side
            // neighbour to exist.
            MapCell below = GetCell(level + 1, row, col);
            dirVec = camera.RotateMapVector(new Vector2(1.0f, 0.0f));
            neighbour = GetCell(level, row + (int)dirVec.Y, col + (int)dirVec.X);
            if (neighbour != null && below != null)
            {
                if (!neighbour.IsVisible || neighbour.IsAir())
                {
                    if (!below.HasWall() || !below.IsVisible)
                    {
                        // Undoes the lift DrawBorders applied so the bottom border sits at the
                        // tile's own base; pos is a copy, so the caller's value is unchanged.
                        if (raised)
                        {
                            pos.Y += 16.0f;
                        }
                        GameLibrary.SpriteDef wallDef;
                        if (GetCell(level, row, col).HasWall())
                        {
                            wallDef = gameDefs.SpriteDef(tSet.BottomLeftBorderID);
                        }
                        else
                        {
                            wallDef = gameDefs.SpriteDef(tSet.BottomLeftBorderID);
                        }
                        spriteBatch.Draw(this.mTileSet.mTexture, pos + wallDef.Offset, wallDef.SourceRectangle, GameLibrary.SpriteDef.NoTintColor, 0f,
                            new Vector2((int)(wallDef.SourceRectangle.Width * 0.5f), (int)(wallDef.SourceRectangle.Height * 0.5f)), 1.0f, wallDef.SpriteEffect, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of DrawLeftBorders for the right side, using the rotated (-1, 0) neighbour for
        /// the top borders and (0, 1) for the bottom border.
        /// </summary>
        private void DrawRightBorders(SpriteBatch spriteBatch, int col, int row, int level, Vector2 pos, bool wall, bool raised)
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            TerrainSettings tSet = gameDefs.TerrainSettings;
            Camera camera = GnomanEmpire.Instance.Camera;

            Vector2 dirVec = camera.RotateMapVector(new Vector2(-1.0f, 0.0f));
            MapCell neighbour = GetCell(level, row + (int)dirVec.Y, col + (int)dirVec.X);
            if (neighbour != null)
            {
                if (!neighbour.IsVisible ||
                    (wall && (!neighbour.HasSupport() && !neighbour.HasRamp())) ||
                    (!wall && neighbour.IsAir() && !neighbour.HasRampTop()))
                {
                    GameLibrary.SpriteDef wallDef = gameDefs.SpriteDef(tSet.TopRightBorderID);
                    Vector2 offsetAddition = Vector2.Zero;
                    if (wall && !raised)
                    {
                        wallDef = gameDefs.SpriteDef(tSet.TopRightWallBorderID);
                    }
                    else if (!wall && raised)
                    {
                        offsetAddition.Y = -16.0f;
                    }
                    spriteBatch.Draw(this.mTileSet.mTexture, pos + wallDef.Offset + offsetAddition, wallDef.SourceRectangle, GameLibrary.SpriteDef.NoTintColor, 0f,
                        new Vector2((int)(wallDef.SourceRectangle.Width * 0.5f), (int)(wallDef.SourceRectangle.Height * 0.5f)), 1.0f, wallDef.SpriteEffect, 0);

                    if (neighbour.IsAir() || !neighbour.IsVisible)
                    {
                        // north east check
                        if (!neighbour.HasRamp())
                        {
                            Vector2 otherOffsetAddition = Vector2.Zero;
                            if (raised)
                            {
                                otherOffsetAddition.Y = -16.0f;
                            }
                            wallDef = gameDefs.SpriteDef(tSet.RightBorderID);
                            spriteBatch.Draw(this.mTileSet.mTexture, pos + wallDef.Offset + otherOffsetAddition, wallDef.SourceRectangle, GameLibrary.SpriteDef.NoTintColor, 0f,
                                new Vector2((int)(wallDef.SourceRectangle.Width * 0.5f), (int)(wallDef.SourceRectangle.Height * 0.5f)), 1.0f, wallDef.SpriteEffect, 0);
                        }
                    }
                    if (wall && !raised)
                    {
                        wallDef = gameDefs.SpriteDef(tSet.RightWallBorderID);
                        spriteBatch.Draw(this.mTileSet.mTexture, pos + wallDef.Offset, wallDef.SourceRectangle, GameLibrary.SpriteDef.NoTintColor, 0f,
                            new Vector2((int)(wallDef.SourceRectangle.Width * 0.5f), (int)(wallDef.SourceRectangle.Height * 0.5f)), 1.0f, wallDef.SpriteEffect, 0);
                    }
                }
            }

            MapCell below = GetCell(level + 1, row, col);
            dirVec = camera.RotateMapVector(new Vector2(0.0f, 1.0f));
            neighbour = GetCell(level, row + (int)dirVec.Y, col + (int)dirVec.X);
            if (neighbour != null && below != null)
            {
                if (!neighbour.IsVisible || neighbour.IsAir())
                {
                    if (!below.HasWall() || !below.IsVisible)
                    {
                        if (raised)
                        {
                            pos.Y += 16.0f;
                        }
                        GameLibrary.SpriteDef wallDef;
                        if (GetCell(level, row, col).HasWall())
                        {
                            wallDef = gameDefs.SpriteDef(tSet.BottomRightBorderID);
                        }
                        else
                        {
                            wallDef = gameDefs.SpriteDef(tSet.BottomRightBorderID);
                        }
                        spriteBatch.Draw(this.mTileSet.mTexture, pos + wallDef.Offset, wallDef.SourceRectangle, GameLibrary.SpriteDef.NoTintColor, 0f,
                            new Vector2((int)(wallDef.SourceRectangle.Width * 0.5f), (int)(wallDef.SourceRectangle.Height * 0.5f)), 1.0f, wallDef.SpriteEffect, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the float coordinates before any truncation: X of -0.5 is rejected although (int)
        /// would give 0, while X of 127.9 on a 128-wide map passes and later indexes column 127.
        /// </summary>
        public bool InBounds(Vector3 pos)
        {
            if ((pos.X >= 0) && (pos.X < mMapWidth))
            {
                if ((pos.Y >= 0) && (pos.Y < mMapHeight))
                {
                    if ((pos.Z >= 0) && (pos.Z < mMapDepth))
                    {
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Integer version taking level, row, column, the same order mLevels uses.
        /// </summary>
        public bool InBounds(int level, int row, int col)
        {
            if ((col >= 0) && (col < mMapWidth))
            {
                if ((row >= 0) && (row < mMapHeight))
                {
                    if ((level >= 0) && (level < mMapDepth))
                    {
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Decides in a fixed order: a cell off the map or blocking movement is never walkable; a
        /// natural floor is; a cell directly over a cell with stairs is; otherwise only a cell with
        /// an embedded floor is.
        /// </summary>
        public bool IsWalkable(Vector3 pos)
        {
            MapCell mapCell = GetCell(pos);

            // Is in map bounds?
            if (mapCell == null)
            {
                return false;
            }

            // Check builtin walls
            if (mapCell.BlocksMovement())
            {
                return false;
            }

            // Check natural (non-embedded) floors
            if (mapCell.HasNaturalFloor())
            {
                return true;
            }

            // Check for stairs below
            MapCell mapBelow = GetCell((int)pos.Z + 1, (int)pos.Y, (int)pos.X);
            if (mapBelow != null)
            {
                if (mapBelow.HasStairs())
                {
                    return true;
                }
            }

            // Check embedded floor
            if (!mapCell.HasEmbeddedFloor())
            {
                return false;
            }

            Grass grass = mapCell.EmbeddedFloor as Grass;
            if (grass != null)
            {
                if (pos.Z < grass.Position.Z)
                {
                    return true;
                }
            }

            if (mapCell.HasEmbeddedFloor())
            {
                return true;
            }

            return false;
        }

        public int PackPosition(Vector3 pos)
        {
            return PackPosition((int)pos.X, (int)pos.Y, (int)pos.Z);
        }
        /// <summary>
        /// Flattens a position to one int, level-major: on a 128 by 128 map, column 3, row 2, level
        /// 1 packs to 16384 + 256 + 3 = 16643. There is no bounds check, so column 128 lands on
        /// column 0 of the next row.
        /// </summary>
        public int PackPosition(int col, int row, int depth)
        {
            return (depth * (mMapWidth * mMapHeight)) + (row * mMapWidth) + col;
        }
        /// <summary>
        /// Reverses PackPosition: 16643 % 16384 is 259, giving column 259 % 128 = 3 and row 259 /
        /// 128 = 2, and level 16643 / 16384 = 1.
        /// </summary>
        public Vector3 UnpackPosition(int packedPos)
        {
            int levelSize = (mMapWidth * mMapHeight);
            int rowSize = packedPos % levelSize;
            return new Vector3(rowSize % mMapWidth, rowSize / mMapWidth, packedPos / levelSize);
        }

        /// <summary>
        /// Returns null instead of throwing for positions off the map, which callers here use as
        /// their bounds test; components are truncated only after the check.
        /// </summary>
        public MapCell GetCell(Vector3 pos)
        {
            if (InBounds(pos))
            {
                return mLevels[(int)pos.Z][(int)pos.Y][(int)pos.X];
            }

            return null;
        }

        public MapCell GetCell(int level, int row, int col)
        {
            if (InBounds(level, row, col))
            {
                return mLevels[level][row][col];
            }

            return null;
        }

        /// <summary>
        /// Decodes like UnpackPosition but goes through the bounds-checked GetCell, so a packed
        /// value of -1 decodes to column -1 and yields null.
        /// </summary>
        public MapCell GetCellPackedPos(int packedPos)
        {
            int levelSize = (mMapWidth * mMapHeight);
            int rowSize = packedPos % levelSize;
            return GetCell(packedPos / levelSize, rowSize / mMapWidth, rowSize % mMapWidth);
        }

        private MapCell GetCellSpecial(int level, int row, int col)
        {
            return InBounds(level, row, col) ? (mLevels[level][row][col]) : (null);
        }

        /// <summary>
        /// Maps a tile section to a cell on the same level: corners to diagonal neighbours, each
        /// pair of edge sections to their shared orthogonal neighbour, Center to the cell itself.
        /// Any section not listed returns null.
        /// </summary>
        public MapCell GetCell(int level, int row, int col, TileSet.TileSection tileSection)
        {
            switch (tileSection)
            {
                case TileSet.TileSection.AboveLeftCorner:
                    {
                        return GetCellSpecial(level, row - 1, col - 1);
                    }

                case TileSet.TileSection.AboveLeftEdge:
                case TileSet.TileSection.AboveRightEdge:
                    {
                        return GetCellSpecial(level, row - 1, col);
                    }

                case TileSet.TileSection.AboveRightCorner:
                    {
                        return GetCellSpecial(level, row - 1, col + 1);
                    }

                case TileSet.TileSection.LeftAboveEdge:
                case TileSet.TileSection.LeftBelowEdge:
                    {
                        return GetCellSpecial(level, row, col - 1);
                    }

                case TileSet.TileSection.Center:
                    {
                        return GetCellSpecial(level, row, col);
                    }

                case TileSet.TileSection.RightAboveEdge:
                case TileSet.TileSection.RightBelowEdge:
                    {
                        return GetCellSpecial(level, row, col + 1);
                    }

                case TileSet.TileSection.BelowLeftCorner:
                    {
                        return GetCellSpecial(level, row + 1, col - 1);
                    }

                case TileSet.TileSection.BelowLeftEdge:
                case TileSet.TileSection.BelowRightEdge:
                    {
                        return GetCellSpecial(level, row + 1, col);
                    }

                case TileSet.TileSection.BelowRightCorner:
                    {
                        return GetCellSpecial(level, row + 1, col + 1);
                    }
            }

            return null;
        }

        /// <summary>
        /// True when any of the four orthogonal neighbours on the same level has support; diagonals
        /// and other levels are not checked, and off-map neighbours are skipped.
        /// </summary>
        public bool NeighbourHasSupport(int level, int row, int col)
        {

            Vector3[] offsets = new Vector3[]
            {
                new Vector3(0, 1, 0),
                new Vector3(-1, 0, 0),
                new Vector3(1, 0, 0),
                new Vector3(0, -1, 0),
            };
            Vector3 pos = new Vector3(col, row, level);

            MapCell cell;

            foreach (Vector3 offset in offsets)
            {
                cell = this.GetCell(pos + offset);

                if (cell != null)
                {
                    if (cell.HasSupport())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Marks visible each neighbour returned for the tile sections valued after Center up to
        /// BelowRightCorner. A non-air neighbour also becomes Outside when this cell is air and
        /// outside.
        /// </summary>
        public void SetNeighboursVisible(int level, int row, int col)
        {
            MapCell currentCell = this.GetCell(level, row, col);

            // The loop starts at Center and skips it, so only sections numbered after it are
            // visited.
            for (int t = (int)TileSet.TileSection.Center; t <= (int)TileSet.TileSection.BelowRightCorner; t++)
            {
                TileSet.TileSection tileSection = (TileSet.TileSection)t;

                if (tileSection != TileSet.TileSection.Center)
                {
                    MapCell mapSource = this.GetCell(level, row, col, tileSection);
                    if (mapSource != null)
                    {
                        mapSource.IsVisible = true;

                        if (!mapSource.IsAir())
                        {
                            if (currentCell.IsAir() && currentCell.Outside)
                            {
                                mapSource.Outside = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes level, row, column and builds the Vector3 as column, row, level.
        /// </summary>
        public void PropagateVisibility(int level, int row, int col, bool outside = false)
        {
            PropagateVisibility(new Vector3(col, row, level), outside);
        }

        /// <summary>
        /// Reveals open space by breadth-first flood fill from pos over the six axis neighbours and
        /// four horizontal diagonals. A hidden neighbour is made visible unless a natural floor
        /// lies between: going up is stopped by a floor in the cell above, going down by a floor in
        /// the current cell. Revealed cells without a natural wall are queued to spread further, so
        /// walls are revealed but stop the fill.
        /// </summary>
        public void PropagateVisibility(Vector3 pos, bool outside = false)
        {
            Vector3[] offsets = new Vector3[]
            {
                // top: pos-z
                new Vector3(0, 0, -1),
                // bottom-left: pos+y
                new Vector3(0, 1, 0),
                // bottom-right: pos+x
                new Vector3(1, 0, 0),
                // top-left: pos-x
                new Vector3(-1, 0, 0),
                // top-right: pos-y
                new Vector3(0, -1, 0),
                // bottom: pos+z
                new Vector3(0, 0, 1),

                // horizontal diagonals
                new Vector3(1, 1, 0),
                new Vector3(-1, 1, 0),
                new Vector3(-1, -1, 0),
                new Vector3(1, -1, 0),
            };


            MapCell central = this.GetCell(pos);

            // Used as a FIFO queue: positions go on the end and are taken from the front. Only
            // hidden cells are queued and they are made visible first, so each cell enters once
            // and the fill ends.
            LinkedList<Vector3> internalPoints = new LinkedList<Vector3>();

            foreach (Vector3 offset in offsets)
            {
                Vector3 newPos = offset + pos;

                MapCell mapSource = this.GetCell(newPos);

                // Skip things that we don't want to look at
                if (mapSource != null)
                {
                    if (!mapSource.IsVisible)
                    {
                        // Smaller Z is the level above; a hidden cell there with a natural floor
                        // stays hidden and is not expanded.
                        if ((newPos.Z < pos.Z) && mapSource.HasNaturalFloor())
                        {
                            continue;
                        }

                        if ((newPos.Z > pos.Z) && central.HasNaturalFloor())
                        {
                            continue;
                        }


                        mapSource.IsVisible = true;

                        // With outside set, every cell revealed in this fill is flagged Outside;
                        // the flag is never cleared here.
                        if (outside)
                        {
                            mapSource.Outside = true;
                        }

                        // Remember natural floors
                        if (!mapSource.HasNaturalWall())
                        {
                            internalPoints.AddLast(newPos);
                        }
                    }
                }
            }

            // Same rules as the first pass, now around each queued position, with central moved to
            // the cell being expanded so the downward floor test uses it.
            while (internalPoints.Count > 0)
            {
                Vector3 currentPos = internalPoints.First();
                internalPoints.RemoveFirst();
                central = this.GetCell(currentPos);

                foreach (var offset in offsets)
                {
                    Vector3 newPos = offset + currentPos;

                    MapCell mapSource = this.GetCell(newPos);
                    if (mapSource != null)
                    {
                        if (!mapSource.IsVisible)
                        {
                            if ((newPos.Z < currentPos.Z) && mapSource.HasNaturalFloor())
                            {
                                continue;
                            }

                            if ((newPos.Z > currentPos.Z) && central.HasNaturalFloor())
                            {
                                continue;
                            }


                            mapSource.IsVisible = true;

                            if (outside)
                            {
                                mapSource.Outside = true;
                            }

                            // Remember natural floors
                            if (!mapSource.HasNaturalWall())
                            {
                                internalPoints.AddLast(newPos);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sets Outside on pos, then walks one level deeper at a time while the current cell does
        /// not block vertical sight, flagging each cell reached. The first blocking cell below is
        /// flagged before the walk stops: with open cells at levels 6 and 7 and a blocking cell at
        /// 8, starting at 5 flags 5 through 8. An off-map start does nothing.
        /// </summary>
        public void PropagateOutside(Vector3 pos, bool outside)
        {
            MapCell mapSource = this.GetCell(pos);

            if (mapSource == null)
            {
                return;
            }

            mapSource.Outside = outside;

            while ((mapSource != null) && (!mapSource.BlocksVerticalLOS()))
            {
                pos.Z += 1;
                mapSource = this.GetCell(pos);
                if (mapSource != null)
                {
                    mapSource.Outside = outside;
                }
            }
        }


        /// <summary>
        /// These overloads default spawnResource to true and reorder a Vector3 into level, row,
        /// column.
        /// </summary>
        public Item RemoveWall(Vector3 pos)
        {
            return RemoveWall((int)pos.Z, (int)pos.Y, (int)pos.X, true);
        }

        public Item RemoveWall(Vector3 pos, bool spawnResource)
        {
            return RemoveWall((int)pos.Z, (int)pos.Y, (int)pos.X, spawnResource);
        }

        public Item RemoveWall(int level, int row, int col)
        {
            return RemoveWall(level, row, col, true);
        }

        // Removes a wall of a type of material and spawns an item into the entity manager on the cell. 
        public Item RemoveWall(int level, int row, int col, bool spawnResource)
        {
            // The cell must exist; there is no null check. The AI director hears of natural walls
            // before the wall is cleared, and the material ID is read before the wall becomes air
            // because the dropped item is made from it.
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            MapCell mapSource = this.GetCell(level, row, col);

            if (mapSource.HasNaturalWall())
            {
                GnomanEmpire.Instance.World.AIDirector.MinedCell(new Vector3(col, row, level));
            }

            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            string materialID = gameDefs.MaterialFromIndex(mapSource.Wall);
            mapSource.Wall = gameDefs.IndexOfMaterial(gameDefs.TerrainSettings.AirMaterialID);

            if (mapSource.EmbeddedWall != null)
            {
                entityManager.DeleteEntity(mapSource.EmbeddedWall);
            }
            // The cell joins the nav graph, then its Outside flag follows the cell above:
            // inherited when that cell is air, set when it has a floor, unchanged when it is
            // neither, and cleared on level 0, each change running down through open cells below.
            this.mNavGraph.AddTile(new Vector3(col, row, level));
            MapCell mapAbove = GetCell(level - 1, row, col);
            if (mapAbove != null)
            {
                if (mapAbove.IsAir())
                {
                    PropagateOutside(new Vector3(col, row, level), mapAbove.Outside);
                }
                else if (mapAbove.HasFloor())
                {
                    PropagateOutside(new Vector3(col, row, level), true);
                }
            }
            else
            {
                PropagateOutside(new Vector3(col, row, level), false);
            }
            // Visibility spreads from the opened cell without marking anything outside.
            PropagateVisibility(level, row, col);

            int tileSectionVal = (int)TileSet.TileSection.Center;

            // Sections from AboveLeftCorner up to Center by value hear that the wall is gone,
            // Center being the cell itself.
            for (int t = (int)TileSet.TileSection.AboveLeftCorner; t <= tileSectionVal; t++)
            {
                TileSet.TileSection tileSection = (TileSet.TileSection)t;

                MapCell mapCell = GetCell(level, row, col, tileSection);

                if (mapCell != null)
                {
                    mapCell.OnWallRemoved(mapSource);
                }
            }

            // Create and spawn an item
            Item item = null;
            // A material type with no item ID yields no item and a null return. With spawnResource
            // the fortress creates the item; otherwise it is spawned in the entity manager at
            // once.
            string itemID = gameDefs.ItemSettings.MaterialTypeToItemID(gameDefs.MaterialDef(materialID).Type);
            if (itemID != null)
            {
                item = new Item(new Vector3(col, row, level), itemID, materialID);

                if (spawnResource)
                {
                    GnomanEmpire.Instance.Fortress.CreateItem(item);
                }
                else
                {
                    GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(item);
                }
            }
            // Light sources are recomputed after the wall is gone, whether or not an item was
            // made.
            GnomanEmpire.Instance.Fortress.UpdateLightSources(new Vector3(col, row, level));
           

            return item;
        }

        /// <summary>
        /// Tells the six axis neighbours and the two diagonals (1, 1) and (1, -1) that the wall at
        /// position was removed, passing the cell itself; off-map neighbours are skipped and an
        /// off-map position does nothing.
        /// </summary>
        public void NotifyAdjacentOfRemovedWall(Vector3 position)
        {
            MapCell cell = this.GetCell(position);

            if (cell == null)
            {
                return;
            }

            Vector3[] offsets = new Vector3[]
            {
                // top: pos-z
                new Vector3(0, 0, -1),
                // bottom-left: pos+y
                new Vector3(0, 1, 0),
                // bottom-right: pos+x
                new Vector3(1, 0, 0),
                // top-left: pos-x
                new Vector3(-1, 0, 0),
                // top-right: pos-y
                new Vector3(0, -1, 0),
                // bottom: pos+z
                new Vector3(0, 0, 1),

                // bottomleft expanded horizontally 
                new Vector3(1, 1, 0),
                // bottom right expanded horizontally
                new Vector3(1, -1, 0),
            };

            foreach (Vector3 offset in offsets)
            {
                MapCell newCell = GetCell(position + offset);
                if (newCell != null)
                {
                    newCell.OnWallRemoved(cell);
                }
            }
        }

        // Removes a floor of a type of material and spawns an item into the entity manager on the cell. 
        public Item RemoveFloor(Vector3 pos, bool spawnResource = true)
        {
            return RemoveFloor((int)pos.Z, (int)pos.Y, (int)pos.X, spawnResource);
        }

        /// <summary>
        /// Clears a floor and updates the cell one level deeper, which must exist because its
        /// visibility is set without a null check. The material ID is read before the floor becomes
        /// air so the item matches what was removed.
        /// </summary>
        public Item RemoveFloor(int level, int row, int col, bool spawnResource = true)
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            MapCell mapSource = this.GetCell(level, row, col);
            string materialID = gameDefs.MaterialFromIndex(mapSource.Floor);
            Vector3 pos = new Vector3(col, row, level + 1);
            MapCell mapwall = GetCell(pos);

            mapSource.Floor = gameDefs.IndexOfMaterial(gameDefs.TerrainSettings.AirMaterialID);
            if (mapSource.EmbeddedFloor != null)
            {
                GnomanEmpire.Instance.EntityManager.DeleteEntity(mapSource.EmbeddedFloor);
            }
            mapSource.OnFloorRemoved(mapSource);

            this.mNavGraph.RemoveTile(new Vector3(col, row, level));

            // The cell below is hidden before visibility is flooded from it with outside set, so
            // its neighbours are revealed and marked outside.
            mapwall.IsVisible = false;

            // When the emptied cell is air and outside, Outside now runs down from the cell below
            // it.
            if (mapSource.IsAir() && mapSource.Outside)
            {
                PropagateOutside(pos, true);
            }

            mapwall.OnFloorRemoved(mapSource);
            PropagateVisibility((int)pos.Z, (int)pos.Y, (int)pos.X, true);

            // Create and spawn an item
            Item item = null;
            string itemID = gameDefs.ItemSettings.MaterialTypeToItemID(gameDefs.MaterialDef(materialID).Type);
            if (itemID != null)
            {
                // The item is placed on the emptied cell, not on the cell below.
                item = new Item(new Vector3(col, row, level), itemID, materialID);


                // Spawn Immediately or drop onto cell where floor is to be removed from
                if (spawnResource)
                {
                    GnomanEmpire.Instance.Fortress.CreateItem(item);
                }
                else
                {
                    GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(item);
                }
            }

            GnomanEmpire.Instance.Fortress.UpdateLightSources(new Vector3(col, row, level));
            
            return item;
        }

        /// <summary>
        /// Registers a new floor at pos: the nav graph gains the tile, the same eight neighbours
        /// NotifyAdjacentOfRemovedWall uses hear OnFloorAdded, and Outside is set on the cell above
        /// and run downward from there. It does not change the cell's Floor value.
        /// </summary>
        public void AddFloor(Vector3 pos)
        {
            MapCell mapSource = this.GetCell(pos);
            this.mNavGraph.AddTile(pos);

            Vector3[] offsets = new Vector3[]
            {
                // top: pos-z
                new Vector3(0, 0, -1),
                // bottom-left: pos+y
                new Vector3(0, 1, 0),
                // bottom-right: pos+x
                new Vector3(1, 0, 0),
                // top-left: pos-x
                new Vector3(-1, 0, 0),
                // top-right: pos-y
                new Vector3(0, -1, 0),
                // bottom: pos+z
                new Vector3(0, 0, 1),

                // bottomleft expanded horizontally 
                new Vector3(1, 1, 0),
                // bottom right expanded horizontally
                new Vector3(1, -1, 0),
            };

            foreach (Vector3 offset in offsets)
            {
                MapCell newCell = GetCell(offset + pos);
                if (newCell != null)
                {
                    newCell.OnFloorAdded(mapSource);
                }
            }

            PropagateOutside(pos + new Vector3(0, 0, -1), true);
        }


        /// <summary>
        /// Renames one legacy material ID and passes every other ID through unchanged.
        /// </summary>
        public static string ConvertMaterialID_Pre78(string materialID)
        {
            if (materialID == "svn.materials.dirt")
            {
                return "material.dirt";
            }
            else
                return materialID;
        }

        /// <summary>
        /// Applies the air rename, or otherwise the Pre78 rename, so a single call covers both.
        /// </summary>
        public static string ConvertMaterialID_Pre76(string materialID)
        {
            if (materialID == "svn.materials.air")
            {
                return "material.empty";
            }
            else
                return ConvertMaterialID_Pre78(materialID);
        }

        /// <summary>
        /// Turns a legacy integer material into an ID string: 0 is empty, 3 is also empty for saves
        /// older than version 82, a few fixed numbers map to named IDs, and anything else takes the
        /// name of the matching GameLibrary.Material value. An undefined number falls back to its
        /// digits, so 9999 would yield "9999".
        /// </summary>
        public static string ConvertMaterialID(int material)
        {
            if (material == 0)
            {
                return "material.empty";
            }

            if (GnomanEmpire.Instance.LoadingSaveVersion < 77)
            {
                if (material == 3)
                {
                    return "material.empty";
                }
            }
            else if (GnomanEmpire.Instance.LoadingSaveVersion < 80)
            {
                if (material == 3)
                {
                    return "material.empty";
                }
            }
            else if (GnomanEmpire.Instance.LoadingSaveVersion < 81)
            {
                if (material == 3)
                {
                    return "material.empty";
                }
            }
            else if (GnomanEmpire.Instance.LoadingSaveVersion < 82)
            {
                if (material == 3)
                {
                    return "material.empty";
                }
            }
            else if (GnomanEmpire.Instance.LoadingSaveVersion < 82)
            {
                if (material == 3)
                {
                    return "material.empty";
                }
            }



            if (material == 68)
            {
                return "material.stone";
            }
            else if (material == 60)
            {
                return "material.grass";
            }
            else if (material == 197)
            {
                return "material.dirt";
            }
            else if (material == 70)
            {
                return "material.empty";
            }

            return ((GameLibrary.Material)material).ToString();
        }

        /// <summary>
        /// Squared distance with the level difference scaled by the settings' depth bias before
        /// squaring: differences of 3, 4 and 2 with bias 2 give 9 + 16 + 16 = 41.
        /// </summary>
        public static float DistanceSquaredWithBias(Vector3 a, Vector3 b)
        {
            float dx = a.X - b.X;
            float dy = a.Y - b.Y;
            float dz = (a.Z - b.Z) * GnomanEmpire.Instance.Settings.DepthDistanceBias;
            return dx * dx + dy * dy + dz * dz;
        }

        /// <summary>
        /// Two cells count as connected only when both exist, both have nav graph nodes and the
        /// nodes share a NavGraphID; no path is searched.
        /// </summary>
        public bool IsConnected(Vector3 a, Vector3 b)
        {
            MapCell cellA = GetCell(a);
            if (cellA == null || cellA.NavGraphNode == null)
            {
                return false;
            }

            MapCell cellB = GetCell(b);
            if (cellB == null || cellB.NavGraphNode == null)
            {
                return false;
            }

            if (cellA.NavGraphNode.NavGraphID != cellB.NavGraphNode.NavGraphID)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Worker for one rectangle of the render range. It traces view lines through the map and
        /// lists the positions worth drawing, setting each cell's HasBeenDrawn so a cell is listed
        /// once; it reads the shared map and camera but never draws.
        /// </summary>
        private sealed class RenderTask
        {
            private Rectangle mRange;
            public List<MapPos> drawnPositions;

            public RenderTask(Rectangle range)
            {
                mRange = range;
                drawnPositions = new List<MapPos>();
            }

            /// <summary>
            /// Static entry point matching the object-state overload of Task.Factory.StartNew; the
            /// state is the RenderTask itself.
            /// </summary>
            public static void Run(object state)
            {
                RenderTask renderTask = (RenderTask)state;
                renderTask.Execute();
            }

            /// <summary>
            /// Visits every column and row of its rectangle, converts each to screen space through
            /// the camera transform, and traces only those inside the screen plus a margin of one
            /// tile, or two tile heights at the bottom, with tile sizes scaled by the zoom.
            /// </summary>
            private void Execute()
            {
                Camera camera = GnomanEmpire.Instance.Camera;
                GameSettings settings = GnomanEmpire.Instance.Settings;
                int level = (int)camera.Level;
                Map map = GnomanEmpire.Instance.Map;
                int tileWidth = (int)(map.TileSet.mTileSize.X * camera.Zoom);
                int tileHeight = (int)(map.TileSet.mTileSize.Y * camera.Zoom);

                for (int row = mRange.Top; row < mRange.Bottom; row++)
                {
                    for (int col = mRange.Left; col < mRange.Right; col++)
                    {
                        Vector2 screenPos = Vector2.Transform(camera.MapIndexToScreenCoords(new Vector2(col, row)), camera.Transform);
                        if (screenPos.X >= -tileWidth && screenPos.Y >= -tileHeight &&
                            screenPos.X <= settings.ScreenWidth + tileWidth && screenPos.Y <= settings.ScreenHeight + tileHeight * 2f)
                        {
                            TraceColumn(col, row, level, map);
                        }
                    }
                }
            }

            /// <summary>
            /// Follows the line of sight from a screen tile at the camera level down through deeper
            /// levels, moving back one or two diagonal steps along the rotated (1, 1) vector per
            /// level by parity of the level distance from the camera. It lists visible cells with
            /// something to draw, spreads sideways through neighbours, and stops at the first
            /// opaque cell.
            /// </summary>
            private void TraceColumn(int col, int row, int level, Map map)
            {
                bool traceLeft = true;
                bool traceRight = true;
                Camera camera = GnomanEmpire.Instance.Camera;
                Vector2 step = camera.RotateMapVector(new Vector2(1f, 1f));
                int cameraLevel = (int)camera.Level;
                bool skipHiddenAir = true;

                // A coordinate counts as outside once it has passed the map edge in the direction
                // the trace moves, which depends on the sign of the rotated step.
                bool colOutside = step.X < 0f ? col >= map.mMapWidth : col < 0;
                bool rowOutside = step.Y < 0f ? row >= map.mMapHeight : row < 0;

                MapCell cell = map.GetCell(level, row, col);
                // When the start is off the map, slide back along the view line until a cell is
                // found or both coordinates are past their edges: with camera level 10 and step
                // (1, 1), (5, 5) moves to (4, 4) at level 11, then to (2, 2) at level 12, since an
                // even level distance adds a second step.
                while (cell == null && (!colOutside || !rowOutside))
                {
                    col -= (int)step.X;
                    row -= (int)step.Y;
                    level += 1;
                    if ((level - cameraLevel) % 2 == 0)
                    {
                        col -= (int)step.X;
                        row -= (int)step.Y;
                    }
                    colOutside = step.X < 0f ? col >= map.mMapWidth : col < 0;
                    rowOutside = step.Y < 0f ? row >= map.mMapHeight : row < 0;
                    cell = map.GetCell(level, row, col);
                }

                if (cell == null)
                {
                    return;
                }

                // An opaque first cell ends the column: a visible cell blocking vertical sight, or
                // a hidden non-air cell when hidden blocks are opaque. It is listed once and
                // nothing behind it is traced.
                if ((cell.IsVisible && cell.BlocksVerticalLOS()) || (!cell.IsVisible && map.OpaqueHiddenBlocks && (!skipHiddenAir || !cell.IsAir())))
                {
                    MapPos mapPos = new MapPos(new Vector3(col, row, level), map.mMapWidth, map.mMapHeight);
                    if (!cell.HasBeenDrawn)
                    {
                        drawnPositions.Add(mapPos);
                        cell.HasBeenDrawn = true;
                    }
                    return;
                }

                // Otherwise the cell is listed only if it has something to draw, and the trace
                // goes on.
                if (!cell.BlocksVerticalLOS() || (!cell.IsVisible && !map.OpaqueHiddenBlocks))
                {
                    if (cell.HasStuffToDraw())
                    {
                        MapPos mapPos = new MapPos(new Vector3(col, row, level), map.mMapWidth, map.mMapHeight);
                        if (!cell.HasBeenDrawn)
                        {
                            drawnPositions.Add(mapPos);
                            cell.HasBeenDrawn = true;
                        }
                    }
                }

                col -= (int)step.X;
                row -= (int)step.Y;
                level += 1;
                // halfStep is true when the new level is an even distance from the camera level;
                // it makes the next move stay on that level before descending again.
                bool halfStep = (level - cameraLevel) % 2 == 0;

                // Neighbour offsets relative to the column position, rotated by the camera inside
                // AddNeighbour: the two sides, the corner between them, and three cells one step
                // further out.
                Vector2 leftOffset = new Vector2(1f, 0f);
                Vector2 rightOffset = new Vector2(0f, 1f);
                Vector2 cornerOffset = new Vector2(1f, 1f);
                Vector2 farLeftOffset = new Vector2(2f, 1f);
                Vector2 farRightOffset = new Vector2(1f, 2f);
                Vector2 farCornerOffset = new Vector2(2f, 2f);

                // Runs while either side still sees through; a side stops for good once
                // AddNeighbour reports a missing, already listed or sight-blocking neighbour.
                // Corner and far neighbours are added each round but never end the loop.
                while (traceLeft || traceRight)
                {
                    if (traceLeft)
                    {
                        traceLeft = AddNeighbour(col, row, level, cell, leftOffset);
                    }
                    if (traceRight)
                    {
                        traceRight = AddNeighbour(col, row, level, cell, rightOffset);
                    }
                    AddNeighbour(col, row, level, cell, cornerOffset);
                    AddNeighbour(col, row, level, cell, farLeftOffset);
                    AddNeighbour(col, row, level, cell, farRightOffset);
                    AddNeighbour(col, row, level, cell, farCornerOffset);

                    if (traceLeft || traceRight)
                    {
                        cell = map.GetCell(level, row, col);
                        if (cell == null)
                        {
                            return;
                        }

                        // An opaque cell on the view line ends the trace only on a full step; on a
                        // half step the trace continues to the next position on the same level.
                        if ((cell.IsVisible && cell.BlocksVerticalLOS()) || (!cell.IsVisible && map.OpaqueHiddenBlocks && (!skipHiddenAir || !cell.IsAir())))
                        {
                            MapPos mapPos = new MapPos(new Vector3(col, row, level), map.mMapWidth, map.mMapHeight);
                            if (!cell.HasBeenDrawn)
                            {
                                drawnPositions.Add(mapPos);
                                cell.HasBeenDrawn = true;
                            }
                            if (!halfStep)
                            {
                                return;
                            }
                        }

                        col -= (int)step.X;
                        row -= (int)step.Y;
                        if (halfStep)
                        {
                            halfStep = false;
                        }
                        else
                        {
                            level += 1;
                            halfStep = (level - cameraLevel) % 2 == 0;
                        }
                    }
                }
            }

            /// <summary>
            /// Looks at one rotated neighbour of the column position. A missing or already listed
            /// neighbour returns false. A considered neighbour that blocks sight is listed and
            /// returns false; otherwise it is listed when it has something to draw and true keeps
            /// that side tracing.
            /// </summary>
            private bool AddNeighbour(int col, int row, int level, MapCell cell, Vector2 offset)
            {
                Map map = GnomanEmpire.Instance.Map;
                Camera camera = GnomanEmpire.Instance.Camera;
                Vector2 direction = camera.RotateMapVector(offset);
                Vector3 position = new Vector3(col + direction.X, row + direction.Y, level);
                MapCell neighbour = map.GetCell(position);

                if (neighbour == null || neighbour.HasBeenDrawn)
                {
                    return false;
                }

                bool skipHiddenAir = true;

                // skipHiddenAir is always true here, so the neighbour is considered when it is
                // visible, or when hidden blocks are opaque and the column cell passed in is not
                // air.
                if (neighbour.IsVisible || (map.OpaqueHiddenBlocks && (!skipHiddenAir || !cell.IsAir())))
                {
                    if (neighbour.BlocksLOS())
                    {
                        MapPos blockingPos = new MapPos(position, map.mMapWidth, map.mMapHeight);
                        if (!neighbour.HasBeenDrawn)
                        {
                            drawnPositions.Add(blockingPos);
                            neighbour.HasBeenDrawn = true;
                        }
                        return false;
                    }

                    if (neighbour.HasStuffToDraw())
                    {
                        MapPos mapPos = new MapPos(position, map.mMapWidth, map.mMapHeight);
                        if (!neighbour.HasBeenDrawn)
                        {
                            drawnPositions.Add(mapPos);
                            neighbour.HasBeenDrawn = true;
                        }
                    }
                    return true;
                }

                // A neighbour outside that condition never blocks sight; it is still listed when
                // it has something to draw.
                if (neighbour.HasStuffToDraw())
                {
                    MapPos mapPos = new MapPos(position, map.mMapWidth, map.mMapHeight);
                    if (!neighbour.HasBeenDrawn)
                    {
                        drawnPositions.Add(mapPos);
                        neighbour.HasBeenDrawn = true;
                    }
                }
                return true;
            }
        }
    }
}
