/*
 * Builds the layered scenery behind the play grid, tints it to the in-game hour, and tears it down
 * on release. Initialize sizes the sky, bedrock, ground and pipe pieces from the grid plus the
 * backdrop margin. It also creates the sidewalk and, unless the camera is at lowest quality, uses
 * a scenario-seeded RNG to lay out buildings and rocks. Update samples an hour-to-colour curve
 * and, at most once per three sim seconds, pushes that colour to the backdrop pieces, floor
 * sprites, clouds and monster. The weather, cloud, monster and fireworks helpers step every frame,
 * and Release undoes Initialize.
 */
using Game.Components;
using Game.Entities.Config;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Sim;
using Game.Util;
using Game.Systems.Events;
using MideTra.Math;
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Game.Session.Sim
{

    /**
     * Generates and manages the backdrop.
     * Defines the various layers of visuals behind the game, including sky images, rolling clouds/weather,
     * and other special effects.
     */
    public class BackdropManager : BaseManager
    {
        /// <summary>
        /// Resource name of the material that MakeGreenScreen loads for the green screen quad.
        /// </summary>
        const string GREEN_SCREEN_MATERIAL_PREFAB = "Green Screen Material";


        public WeatherTracker rain { get { return _weather; } }
        public MonsterTracker monsters { get { return _monsters; } }
        public Fireworks fireworks { get { return _fireworks; } }


        private GameObject _sky;
        private GameObject _ground;
        private GameObject _bedrock;
        private GameObject _pipe;
        private GameObject _greenscreen;
        private GameObject _buildingContainer;
        private GameObject _rockContainer;
        private Entity _sidewalk;
        private List<Entity> _buildingPieces;
        private List<Entity> _rockPieces;
        /// <summary>
        /// Seeded from the scenario seed in Initialize and used only by building and rock
        /// generation, so the same seed and call order give the same city layout.
        /// </summary>
        private IRandom cityRng;

        /// <summary>
        /// Maps an hour from 0 to 24 to a tint; it is filled in Initialize and sampled by Update
        /// and UpdateFloorSpriteColor.
        /// </summary>
        private ColorMapper _bgcolors = new ColorMapper();
        /// <summary>
        /// Sim time of the last recolor pass; it starts at 0, so the first pass happens once sim
        /// time exceeds 3 seconds.
        /// </summary>
        private float _lastColorUpdateTimeSimSeconds;
        private WeatherTracker _weather = new WeatherTracker();
        private CloudGate _clouds = new CloudGate();
        private MonsterTracker _monsters = new MonsterTracker();
        private Fireworks _fireworks = new Fireworks();

        public BackdropManager() : base()
        {
        }

        /// <summary>
        /// Initialize reads the board grid and creates entities through the entity manager, so
        /// these managers are listed as its dependencies.
        /// </summary>
        public override List<Type> GetManagerDependencies()
        {
            List<Type> deps = new List<Type>();
            deps.Add(typeof(global::Game.Session.Board.BoardManager));
            deps.Add(typeof(SimManager));
            deps.Add(typeof(EntityManager));
            return deps;
        }


        public override void Initialize(SessionContext ctx)
        {
            base.Initialize(ctx);

            // Setup layers of backdrop.  Each layer should appear above the layers that precede it.
            // Each unit in Unity coordinates should be 100x100 pixels at 100% zoom and be 1x1 squares otherwise; this
            // allows us to map grid cells to unity coords at a 1:1 ratio.

            cityRng = new Xorshift();
            // XOR with a fixed mask makes this stream derive from the scenario seed without
            // equalling it.
            cityRng.Init(Game.ctx.scenario.rngseed ^ 0xF0F0F0F0);

            GridPos margin = Board.BoardManager.BACKDROP_MARGIN;
            Grid grid = Game.ctx.board.grid;
            // These sizes are in grid cells; the margin is added on both sides horizontally but
            // only once above the map, so mapwidth 40 with margin.x 5 gives 50 cells.
            float worldwidth = (grid.mapwidth + margin.x * 2);
            float worldtop = (grid.maptop + margin.y);

            // MakeBGPiece uses rect.x and rect.y as the position, so placing the sky at worldtop/2
            // with height worldtop fills y from 0 up to worldtop; with maptop 10 and margin.y 5
            // that is 0 to 15 cells.
            var rect = new Rect(0, (worldtop / 2) * global::Game.Session.Board.Grid.CELLSIZE.y, worldwidth * global::Game.Session.Board.Grid.CELLSIZE.x, worldtop * global::Game.Session.Board.Grid.CELLSIZE.y);
            _sky = MakeBGPiece("BG Sky", rect, null, AnimationLayer.BackdropFar);

            // Negating mapbottom turns the depth below the grid into a positive height; with
            // mapbottom -6 and margin.y 5 the bedrock is 11 cells tall, centred at -5.5, filling 0
            // down to -11.
            float worldbottom = (-grid.mapbottom + margin.y);
            rect = new Rect(0, (-worldbottom / 2) * global::Game.Session.Board.Grid.CELLSIZE.y, worldwidth * global::Game.Session.Board.Grid.CELLSIZE.x, worldbottom * global::Game.Session.Board.Grid.CELLSIZE.y);
            _bedrock = MakeBGPiece("BG Bedrock", rect, 100f, AnimationLayer.BackdropBedrock);

            // Ground and pipe use fixed heights in world units rather than cells: 450 centred at
            // -225 spans 0 to -450, and the 100-unit pipe spans 0 to -100, both overlapping the
            // top of the bedrock and separated by their animation layers.
            var h = 450f;
            rect = new Rect(0, -h / 2, worldwidth * global::Game.Session.Board.Grid.CELLSIZE.x, h);
            _ground = MakeBGPiece("BG Ground", rect, 100f, AnimationLayer.BackdropGround);

            var p = 100;
            rect = new Rect(0, -p / 2, worldwidth * global::Game.Session.Board.Grid.CELLSIZE.x, p);
            _pipe = MakeBGPiece("BG Pipe", rect, 100f, AnimationLayer.BackdropPipe);

            // Created inactive; ShowGreenScreen sizes and enables it later.
            _greenscreen = MakeGreenScreen(false);

            // Height and offset are divided by CELLSIZE.y here and multiplied back inside
            // MakeBackdropEntity, so the sidewalk ends up 13 world units tall and shifted 4.5
            // units down, while its width is worldwidth cells.
            _sidewalk = MakeBackdropEntity("backdrop-sidewalk", worldwidth, 13f / Grid.CELLSIZE.y, -4.5f / Grid.CELLSIZE.y);

            // Construct the container for the building stuff
            _buildingContainer = new GameObject();
            _buildingContainer.name = "bg buildings";
            _buildingPieces = new List<Entity>();

            // Construct the container for the rock stuff
            _rockContainer = new GameObject();
            _rockContainer.name = "rocks";
            _rockPieces = new List<Entity>();


            // At lowest quality no buildings or rocks are created; the piece lists stay empty, so
            // the recolor and release loops do nothing for them.
            if (!Game.serv.camera.IsQualityLowest)
            {
                GenerateBuildings();
                // Each call lays one band of rock sprites with y in grid cells below row 0; the
                // bedrock bands sit deeper and use a wider step.
                GenerateRocks("backdrop-ground-rock", new RandomRangeF(-2.0f, 2.0f), new RandomRangeF(-1.0f, -2.3f, RandomDistribution.Normal), 2);
                GenerateRocks("backdrop-ground-bedrock-small", new RandomRangeF(-1.0f, 1.0f), new RandomRangeF(-3.0f, -5.0f), 3);
                GenerateRocks("backdrop-ground-bedrock", new RandomRangeF(-1.0f, 1.0f), new RandomRangeF(-4.0f, -6.0f), 3);
            }

            Game.serv.camera.ResetCameraPositionAndZoom();

            // Keys are hours of the day and values are hex colours at those hours; the first and
            // last entries match, so the tint stays continuous when the hour wraps from 24 back to
            // 0.
            _bgcolors.InitFromHexStrings(
                new List<float>() { 0, 4, 7, 10, 16, 20, 24 },
                new List<string>() { "4e5678", "4e5678", "fadfc7", "ffffff", "ffffff", "cea37c", "4e5678" }
            );

            // The weather origin sits at the top of the map plus margin, at z 150, and its width
            // is the map width plus one margin, in world units.
            _weather.Initialize(new Vector3(0, (margin.y + grid.maptop) * Grid.CELLSIZE.y, 150), (margin.x + grid.mapwidth) * Grid.CELLSIZE.x);
            _clouds.Initialize();
            _monsters.Initialize();
            _fireworks.Initialize();
        }

        /// <summary>
        /// Tears down in roughly the reverse of Initialize: helpers first, then entities, then the
        /// plain GameObjects, nulling each field afterwards.
        /// </summary>
        public override void Release()
        {
            _fireworks.Release();
            _monsters.Release();
            _clouds.Release();
            _weather.Release();

            // release buildings
            for (int i = 0, iend = _buildingPieces.Count; i < iend; ++i)
            {
                // RemoveEntity returns null, so this assignment clears each slot as its entity is
                // destroyed.
                _buildingPieces[i] = RemoveEntity(_buildingPieces[i]);
            }

            for (int i = 0, iend = _rockPieces.Count; i < iend; ++i)
            {
                _rockPieces[i] = RemoveEntity(_rockPieces[i]);
            }

            _buildingPieces = _rockPieces = null;

            _sidewalk = RemoveEntity(_sidewalk);
            // The building and rock containers are destroyed only after their child entities have
            // been handed to the entity manager above.
            UnityEngine.Object.Destroy(_buildingContainer);
            UnityEngine.Object.Destroy(_rockContainer);
            UnityEngine.Object.Destroy(_greenscreen);
            _greenscreen = _buildingContainer = _rockContainer = null;

            UnityEngine.Object.Destroy(_pipe);
            UnityEngine.Object.Destroy(_ground);
            UnityEngine.Object.Destroy(_bedrock);
            UnityEngine.Object.Destroy(_sky);
            _pipe = _ground = _bedrock = _sky = null;

            base.Release();
        }

        // Create and return the backdrop for the game.

        private GameObject MakeBGPiece(string prefab, Rect rect, float? texw, AnimationLayer layer)
        {
            // Loaded by name from a Resources folder, then scaled to the rect's size and placed at
            // rect.x, rect.y, so callers pass the centre rather than a corner.
            var prefabobj = Resources.Load(prefab);
            GameObject go = UnityEngine.Object.Instantiate(prefabobj) as GameObject;

            var depth = AnimationEntry.FindDepth(layer);
            go.transform.localScale = new Vector3(rect.width, rect.height, 1);
            go.transform.localPosition = new Vector3(rect.x, rect.y, depth);
            // With a texture width the material repeats horizontally instead of stretching: a
            // piece 5000 units wide with texw 100 tiles the texture 50 times, while the vertical
            // scale stays 1.
            if (texw.HasValue)
            {
                var mat = go.GetComponent<Renderer>().material;
                mat.mainTextureScale = new Vector2(rect.width / texw.Value, 1);
            }
            go.name = prefab.ToLowerInvariant();
            return go;
        }

        // Create a backdrop entity with the given dimensions.

        private Entity MakeBackdropEntity(string template, float cellw, float cellh, float celldy)
        {
            // Scale and offset are given in cells and converted to world units with CELLSIZE; the
            // sprite stays at x 0.
            var entity = Game.ctx.entityman.CreateByName(template);
            entity.components.sprite.SetScale(cellw * Grid.CELLSIZE.x, cellh * Grid.CELLSIZE.y);
            entity.components.sprite.MoveAnimation(new WorldPos(0, celldy * Grid.CELLSIZE.y));
            return entity;
        }

        private Entity MakeRock(string template, GridPosF pos)
        {
            var entity = Game.ctx.entityman.CreateByName(template);
            entity.components.sprite.MoveAnimation(pos.ToWorldPos());
            // Reparented with worldPositionStays true, so the position just set is kept; the rock
            // is also tracked in _rockPieces for recoloring and release.
            entity.go.transform.SetParent(_rockContainer.transform, true);
            _rockPieces.Add(entity);
            return entity;
        }

        private Entity MakeBuildingPieceEntity(string template,  GridPos pos, float depth)
        {
            Entity entity = Game.ctx.entityman.CreateByName(template);
            entity.go.transform.SetParent(_buildingContainer.transform, true);
            // Each piece is placed through the grid's position conversion and given the building's
            // depth, so every floor of one building shares that depth.
            entity.components.sprite.ActivateLayout(LayoutType.Open);
            entity.components.sprite.MoveAnimation(Game.ctx.board.grid.GridPosToWorldPos(pos));
            entity.components.sprite.SetLayoutPiecesDepth(depth);
            _buildingPieces.Add(entity);
            return entity;
        }

        private Entity RemoveEntity(Entity e)
        {
            // A null entity only logs an error; either way the method returns null, so callers can
            // clear their reference in one assignment.
            if (e != null)
            {
                Game.ctx.entityman.DestroyEntity(e, false);
            }
            else
            {
                Logger.Error("Missing backdrop!");
            }
            return null;
        }

        // resize the gameobject to fit the given rect.  The object is
        // centered vertically on the midpoint of the rect and stretched by the
        // width and height of the rect.
        public static void ResizeGameObjectToMatchRect(GameObject go, Rect rect)
        {
            // Only y comes from the rect's midpoint; x is forced to 0 and z keeps its current
            // value. A rect from y -10 to 30 gives a centre of 10 and a height scale of 40.
            var v = new Vector2(0, rect.yMin + rect.yMax) / 2;
            go.transform.localScale = new Vector3(rect.width, rect.height, 1);
            go.transform.localPosition = new Vector3(v.x, v.y, go.transform.localPosition.z);
        }

        // Create buildings of variable depth and height on the stage.
        private void ConstructBuilding(int xPos, int repeatFloors, float depth)
        {
            List<BuildingDefintion> templates = Game.serv.globals.settings.world.buildings.templates;
            // One template is picked per building and used for every floor, so its ground floor,
            // middle floors and roof come from the same definition.
            int choice = cityRng.Generate(0, templates.Count);
            MakeBuildingPieceEntity(templates[choice].groundfloor, new GridPos(xPos, 0), depth);
            MakeBuildingPieceEntity(templates[choice].secondfloor, new GridPos(xPos, 1), depth);

            // Floors stack by grid row: ground at 0, second at 1, repeat floors at 2 through
            // repeatFloors+1, and the roof at repeatFloors+2. With repeatFloors 3 that makes six
            // pieces in rows 0 to 5.
            for (int i = 2; i < repeatFloors + 2; i++)
                MakeBuildingPieceEntity(templates[choice].repeatfloor, new GridPos(xPos, i), depth);

            MakeBuildingPieceEntity(templates[choice].roof, new GridPos(xPos, repeatFloors + 2), depth);
        }

        public void GenerateBuildings()
        {
            BuildingsDefinition bdef = Game.serv.globals.settings.world.buildings;
            // Building columns extend one building width past each side of the map; with mapleft
            // 0, mapright 40 and buildingwidth 4 they run from -4 to 44.
            int leftEdgeOfBoard = Game.ctx.board.grid.mapleft - bdef.buildingwidth;
            int rightEdgeOfBoard = Game.ctx.board.grid.mapright + bdef.buildingwidth;

            // Always construct buildings in the corners.
            ConstructBuilding(leftEdgeOfBoard, 3, bdef.boundingbuildingdepth);
            // The right corner building starts at rightEdge - buildingwidth + 1, so an edge of 44
            // and a width of 4 give 41; both corner buildings get the boundary depth and 3 repeat
            // floors.
            ConstructBuilding(rightEdgeOfBoard - bdef.buildingwidth + 1, 3, bdef.boundingbuildingdepth);

            // Repeatedly generate buildings of varying depth and height.
            RandomRange xOffset = new RandomRange(5, 8);
            // The step is drawn from the city RNG each pass using the 5 to 8 range, and the loop
            // runs while xPos is at most the right edge.
            for (int xPos = leftEdgeOfBoard; xPos <= rightEdgeOfBoard; xPos += cityRng.Generate(xOffset))
            {
                // The int cast drops any fraction, so depths are whole numbers.
                float aDepth = (int)cityRng.Generate(bdef.mindepth, bdef.maxdepth);

                // Calculate the height for the building based on it's depth.
                int minHeight = (int)((aDepth - bdef.mindepth) / bdef.depthperheight);
                // Deeper buildings get more floors: with mindepth 10, depthperheight 3 and a depth
                // of 16, minHeight is 2 and the floor count is drawn between 3 and 2 +
                // heightvariation.
                int heightOffset = cityRng.Generate(minHeight + 1, minHeight + bdef.heightvariation);

                // Construct the building
                ConstructBuilding(xPos, heightOffset, aDepth);
            }
        }


        /**
         *  Create rocks at random positions across the play area but below the bottom of the play area.
         * The rock is placed at a position in the range of (j + xrange.rand), (-yrange).rand for j from mapleft to mapright, at xstep increments.
         * @param template The template to use when making the rocks
         * @param xrange The range of values by which to possibly offset the x-coordinate
         * @param yrange The range of values by which to offset the y-coordinate
         * @param xstep The step-value to use when iterating the map from left to right.
         */
        private void GenerateRocks(string template, RandomRangeF xrange, RandomRangeF yrange, int xstep)
        {
            // Rocks span the map plus the backdrop margin on each side, the same margin used for
            // the world width in Initialize.
            int xBuf = BoardManager.BACKDROP_MARGIN.x;
            Grid grid = Game.ctx.board.grid;
            int leftEdgeOfBoard = grid.mapleft - xBuf;
            int rightEdgeOfBoard = grid.mapright + xBuf;

            // The end is exclusive; with edges -5 and 25 and xstep 3, this places 10 rocks at base
            // columns -5, -2, up to 22, before jitter.
            for (var i = leftEdgeOfBoard; i < rightEdgeOfBoard; i += xstep)
            {
                var x = i + cityRng.Generate(xrange);
                var y = cityRng.Generate(yrange);
                MakeRock(template, new GridPosF(x, y));
            }
        }




        // Create a sprite representing a green screen.
        // This is used as replacement wallpaper of sorts, shown over the original background whenever the user
        // enables the "greenscreen" option.
        GameObject MakeGreenScreen(bool active)
        {
            // A built-in quad is used and its collider is destroyed, leaving only the mesh and
            // renderer.
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            UnityEngine.Object.Destroy(go.GetComponent<Collider>() );
            Renderer renderer = go.GetComponent<Renderer>();
            SpriteComponent.CleanUpRendererComponent(renderer);
            // ColorizeGreenScreen later sets the colour on this renderer's material.
            renderer.material = Resources.Load(GREEN_SCREEN_MATERIAL_PREFAB) as Material;
            go.name = "Green Screen";
            go.SetActive(active);
            return go;
        }

        public void ColorizeGreenScreen(Color c)
        {
            // Renderer.material gives this renderer its own material instance, so the loaded
            // material asset is not changed.
            _greenscreen.GetComponent<Renderer>().material.color = c;
        }

        public void ShowGreenScreen(bool show)
        {
            // Returns early when the visibility already matches, so repeated calls do not resize
            // again.
            if (show == _greenscreen.activeSelf)
                return;
            _greenscreen.SetActive( show );
            if (show)
            {
                // Resized on every show to the bounds returned at that moment.
                ResizeGameObjectToMatchRect(_greenscreen, BoardManager.GenerateBackdropBounds());
                // Only the world position's z is changed; x and y come from the resize.
                Vector3 greenScreenDepth = _greenscreen.transform.position;
                greenScreenDepth.z = AnimationEntry.FindDepth(AnimationLayer.BackdropPipe) - 1f; // render greenscreen above pipe.
                _greenscreen.transform.position = greenScreenDepth;
            }
        }

        /// <summary>
        /// Four-entry buffer reused by HelpColorize; Unity requires a mesh's colors array to match
        /// its vertex count, so this fits four-vertex meshes such as quads.
        /// </summary>
        private Color[] tmp_colors = new Color[] { Color.black, Color.black, Color.black, Color.black };

        public override void Update()
        {
            base.Update();

            // Converts elapsed calendar days to an hour in [0, 24): 2.75 days gives 66 hours,
            // which wraps to 18.
            float hour = Game.ctx.clock.elapsedCalDays * 24f % 24f;
            Color c = (Color)_bgcolors.Eval(hour);

            // only recolor every 3 secs, instead of every frame
            float elapsedTimeRelativeToLastColorUpdate = Game.ctx.clock.elapsedSimSeconds - _lastColorUpdateTimeSimSeconds;
            // The interval is measured in sim seconds, so recoloring follows the sim clock rather
            // than real time.
            if ( elapsedTimeRelativeToLastColorUpdate > 3f )
            {
                _lastColorUpdateTimeSimSeconds = Game.ctx.clock.elapsedSimSeconds;
                for (int i = 0; i < _buildingPieces.Count; ++i)
                {
                    _buildingPieces[i].components.sprite.SetColor(c);
                }
                for (int i = 0; i < _rockPieces.Count; ++i)
                {
                    _rockPieces[i].components.sprite.SetColor(c);
                }
                // Floor sprites are recolored through each visited cell's wall entity, and only
                // where that entity has a floor component.
                Game.ctx.board.grid.ForEachGridCellWithEndcap(cell => {
                    var ent = Game.ctx.entityman.Find(cell.wallId);
                    if (ent != null && ent.components.floor != null)
                        ent.components.sprite.SetColor(c);
                    });

                // The four plain GameObject layers are tinted through their mesh vertex colours
                // rather than a sprite colour.
                HelpColorize(_pipe, c);
                HelpColorize(_ground, c);
                HelpColorize(_bedrock, c);
                HelpColorize(_sky, c);
                _clouds.Colorize(c);
                _monsters.Colorize(c);
            }

            // These helpers step every frame regardless of the recolor throttle.
            _weather.Update();
            _clouds.Update();
            _monsters.Update();
            _fireworks.Update();
        }

        public void UpdateFloorSpriteColor(GridCell cell)
        {
            float hour = Game.ctx.clock.elapsedCalDays * 24f % 24f;
            // Cells with any endcap take the time-of-day tint, and all other cells are reset to
            // white.
            Color c = cell.hasEndcapAny ? (Color)_bgcolors.Eval(hour) : Color.white;
            var ent = Game.ctx.entityman.Find(cell.wallId);
            if (ent != null && ent.components.floor != null)
                ent.components.sprite.SetColor(c);
        }

        private void HelpColorize(GameObject go, Color c)
        {
            for ( int i = 0, iend = tmp_colors.Length; i < iend; ++i)
            {
                tmp_colors[i] = c;
            }
            // Assigning mesh.colors replaces every vertex colour at once, so the whole piece gets
            // one uniform tint.
            var mesh = go.GetComponent<MeshFilter>().mesh;
            mesh.colors = tmp_colors;
        }

    }
}
