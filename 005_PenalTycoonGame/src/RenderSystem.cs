/*
 * Draws one frame of the game world in a single camera-transformed SpriteBatch pass, in this
 * order: floor tiles, walls with their junction squares, an optional debug grid, other positioned
 * sprites, then zone labels, so each later layer covers the earlier ones. Sprite frames come from
 * one baked texture atlas; sprite ids missing from the atlas are collected into a set and logged
 * once each after the batch ends. Tiles, walls and entities on a floor other than the camera's are
 * still drawn, then darkened with a half-transparent black overlay. Walls and junction squares are
 * queued as closures grouped by floor and flushed in ascending floor order. The class also
 * registers five line providers on a debug-overlay entity: it fills the tile, wall and entity
 * counters every frame, and the FPS and camera readouts only while the world's debug flag is on.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;    
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PenalTycoon.Core;
using PenalTycoon.Core.ECS;
using PenalTycoon.Core.ECS.Extensions;
using PenalTycoon.Core.MapTile;
using PenalTycoon.Core.TextureAtlasSupport;
using PenalTycoon.Core.ECS.Component;
using PenalTycoon.Core.ECS.Component.Floor;
using PenalTycoon.Core.ECS.Component.Wall;
using PenalTycoon.Core.ECS.Component.Zone;
using PenalTycoon.Core.Geometry;
using PenalTycoon.Core.MapTile.Wall;
using PenalTycoon.Game.Camera;
using PenalTycoon.Game.DebugTools;
using PenalTycoon.Game.DebugTools.DebugOverlay;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace PenalTycoon.Game;

class RenderSystem : IRenderSystem
{
    /// <summary>
    /// Used only for warnings about unregistered sprite ids and about floor or wall entities that
    /// lack the components needed to draw them.
    /// </summary>
    private ILogger<RenderSystem> _logger;

    private readonly SpriteBatch _spriteBatch;
    /// <summary>
    /// TryGet maps a sprite id to its frame rectangle, and BakedTexture is the single texture that
    /// every atlas-based draw in this class samples.
    /// </summary>
    private readonly TextureAtlas<Texture2D> _textureAtlas;
    /// <summary>
    /// A 1x1 white texture that is created on first use, because it needs the graphics device. It
    /// is stretched and tinted for the fog overlays and the debug grid lines.
    /// </summary>
    private Lazy<Texture2D> _solid;

    /// <summary>
    /// The entity that receives the five line providers in the constructor; after that, this class
    /// only writes fields on those providers.
    /// </summary>
    private Entity _debugOverlay;
    private FpsDebugLineComponent _fpsDebugLineComponent;
    private CameraStateDebugLinesComponent _cameraStateDebugLinesComponent;
    private TilesRenderedDebugLineComponent _tilesRenderedDebugLineComponent;
    private WallsRenderedDebugLineComponent _wallsRenderedDebugLineComponent;
    private EntitiesRenderedDebugLineComponent _entitiesRenderedDebugLineComponent;
    /// <summary>
    /// The font used for zone labels, passed into RenderLabelledZones on every Draw.
    /// </summary>
    private SpriteFont _labelledZonesFont;
    
    /// <summary>
    /// Counts the frames since the stopwatch last restarted; UpdateFps turns the count and the
    /// elapsed time into a rate about once per second.
    /// </summary>
    private int _frameCounter;
    /// <summary>
    /// Starts running at construction, so the first FPS reading covers the time from construction
    /// onward.
    /// </summary>
    private readonly Stopwatch _frameTimer = Stopwatch.StartNew();
    
    #region Debug info classes
    
    /// <summary>
    /// Draw copies the camera position, zoom and floor into these fields while debug is on, and
    /// ProvideDebugLines formats them as three lines.
    /// </summary>
    private class CameraStateDebugLinesComponent : IDebugOverlayComponent
    {
        public Vector2 CamPos;
        public float CamZoom;
        public int ActiveFloor;
        
        public List<string> ProvideDebugLines()
        {
            const int NUMBER_OF_LINES = 3;
            var lines = new List<string>(NUMBER_OF_LINES);
            // SetCount fills the list with three null entries, and AsSpan exposes its backing
            // array, so the lines are written by index without Add.
            CollectionsMarshal.SetCount(lines, NUMBER_OF_LINES);
            var span = CollectionsMarshal.AsSpan(lines);
            
            var writeIndex = 0;
            // Each coordinate is rounded to two decimals, so an X of 12.3456 prints as 12.35.
            span[writeIndex] = $"Camera: {RoundToDecimalPlaces(CamPos.X, 2)}, {RoundToDecimalPlaces(CamPos.Y, 2)}";
            writeIndex++; 
            span[writeIndex] = $"Zoom: {RoundToDecimalPlaces(CamZoom, 2)}";
            writeIndex++;
            span[writeIndex] = $"Floor: {ActiveFloor}";
            
            return lines;
        }
        
        /// <summary>
        /// The float is converted to decimal before rounding so the printed text has no binary
        /// float noise. Math.Round on a decimal rounds midpoints to even, so 2.125 gives 2.12.
        /// </summary>
        private decimal RoundToDecimalPlaces(float value, int decimals) => Math.Round((decimal)value, decimals);
    }
    
    /// <summary>
    /// Holds the rate that UpdateFps computes; the value stays 0 until the first full second has
    /// been measured.
    /// </summary>
    private class FpsDebugLineComponent : IDebugOverlayComponent
    {
        public float FPS;

        public List<string> ProvideDebugLines()
        {
            const int NUMBER_OF_LINES = 1;
            var lines = new List<string>(NUMBER_OF_LINES);
            CollectionsMarshal.SetCount(lines, NUMBER_OF_LINES);
            var span = CollectionsMarshal.AsSpan(lines);
            
            var writeIndex = 0;
            // The cast truncates toward zero, so 59.9 is shown as 59.
            span[writeIndex] = $"FPS: {(int)FPS}";
            
            return lines;
        }
    }
    
    /// <summary>
    /// RenderFloorTiles overwrites this every frame with the number of tiles it actually drew, not
    /// counting culled tiles or tiles with missing sprites.
    /// </summary>
    private class TilesRenderedDebugLineComponent : IDebugOverlayComponent
    {
        public uint TilesRendered;

        public List<string> ProvideDebugLines()
        {
            const int NUMBER_OF_LINES = 1;
            var lines = new List<string>(NUMBER_OF_LINES);
            CollectionsMarshal.SetCount(lines, NUMBER_OF_LINES);
            var span = CollectionsMarshal.AsSpan(lines);
            
            var writeIndex = 0;
            span[writeIndex] = $"Tiles rendered per frame: {TilesRendered}";
            
            return lines;
        }
    }

    /// <summary>
    /// RenderWalls overwrites this every frame with the number of wall segments and junction
    /// squares it queued.
    /// </summary>
    private class WallsRenderedDebugLineComponent : IDebugOverlayComponent
    {
        public uint WallSegmentsRendered;

        public List<string> ProvideDebugLines()
        {
            const int NUMBER_OF_LINES = 1;
            var lines = new List<string>(NUMBER_OF_LINES);
            CollectionsMarshal.SetCount(lines, NUMBER_OF_LINES);
            var span = CollectionsMarshal.AsSpan(lines);
            
            var writeIndex = 0;
            span[writeIndex] = $"Wall segments rendered per frame: {WallSegmentsRendered}";
            
            return lines;
        }
    }

    /// <summary>
    /// RenderRegularEntities overwrites this every frame with the number of entities that passed
    /// culling and had an atlas frame.
    /// </summary>
    private class EntitiesRenderedDebugLineComponent : IDebugOverlayComponent
    {
        public uint EntitiesRendered;

        public List<string> ProvideDebugLines()
        {
            const int NUMBER_OF_LINES = 1;
            var lines = new List<string>(NUMBER_OF_LINES);
            CollectionsMarshal.SetCount(lines, NUMBER_OF_LINES);
            var span = CollectionsMarshal.AsSpan(lines);
            
            var writeIndex = 0;
            span[writeIndex] = $"Entities rendered per frame: {EntitiesRendered}";
            
            return lines;
        }
    }

    #endregion
    
    /// <summary>
    /// Stores the dependencies and attaches every debug line provider to the overlay entity right
    /// away, so each provider field that Draw writes to already holds an instance.
    /// </summary>
    public RenderSystem(
        ILoggerFactory loggerFactory,
        SpriteBatch spriteBatch,
        TextureAtlas<Texture2D> textureAtlas,
        Entity debugOverlay,
        SpriteFont labelledZonesFont)
    {
        _logger = loggerFactory.CreateLogger<RenderSystem>();
        
        _spriteBatch = spriteBatch;
        _textureAtlas = textureAtlas;
        // Lazy defers creating the texture until the first fog overlay or grid line needs it.
        _solid = new Lazy<Texture2D>(GetSolidTexture);
        _debugOverlay = debugOverlay;
        _labelledZonesFont = labelledZonesFont;

        InitFpsDebugLineComponent();
        InitCameraStateDebugLinesComponent();
        InitTilesRenderedDebugLineComponent();
        InitWallsRenderedDebugLineComponent();
        InitEntitiesRenderedDebugLineComponent();
    }

    /// <summary>
    /// Creates a single white pixel. The colour passed at draw time tints it (half-alpha black for
    /// fog, white for the grid), and the destination rect or scale stretches it.
    /// </summary>
    private Texture2D GetSolidTexture()
    {
        var texture = new Texture2D(_spriteBatch.GraphicsDevice, 1, 1);
        texture.SetData(new[] { Color.White });
        return texture;
    }

    /// <summary>
    /// Renders every layer between one Begin and End, then logs the sprite ids that failed atlas
    /// lookup. deltaTime is not read here; the FPS is measured with the stopwatch instead.
    /// </summary>
    public void Draw(World world, double deltaTime)
    {
        // The flag is read once so that every debug branch in this frame agrees. Frames are
        // counted only while debug is on.
        var debugEnabled = IsDebugEnabled(world);
        if (debugEnabled)
            UpdateFps();
        // Without a batch, nothing is drawn, but the FPS counting above has already run.
        if (_spriteBatch is null) return;

        // Takes the first entity that carries a CameraComponent. The null-conditional chain yields
        // null when there is no such entity.
        var camera = world.EntitiesWith<CameraComponent>().FirstOrDefault()?.Get<CameraComponent>()?.Camera;
        // The visible rect is in world units, which is the same space as tile rects and entity
        // positions, because the batch is transformed by the camera matrix.
        var bounds = camera.GetVisibleWorldRect();

        if (debugEnabled)
        {
            _cameraStateDebugLinesComponent.CamPos = camera.Position;
            _cameraStateDebugLinesComponent.CamZoom = camera.Zoom;
            _cameraStateDebugLinesComponent.ActiveFloor = camera.Floor;
        }
        
        // A set is used so that an id shared by many tiles is logged only once per frame.
        var failedSpriteIds = new HashSet<NamespacedId>();
        
        // With Begin's default deferred sort mode and layer depth 0 everywhere, sprites appear in
        // the order of the draw calls. The order of the passes below is therefore the stacking
        // order.
        _spriteBatch.Begin(transformMatrix: camera?.GetTransform() ?? Matrix.Identity);
        
        RenderFloorTiles(world, camera, bounds, failedSpriteIds);
        RenderWalls(world, camera, bounds, failedSpriteIds);
        if (debugEnabled)
            RenderDebugTileGrid(world, bounds, camera.Zoom);
        RenderRegularEntities(world, camera, bounds, failedSpriteIds);
        RenderLabelledZones(world, camera, bounds, _labelledZonesFont);
        
        _spriteBatch.End();
        
        // Each distinct missing id gives one warning, and this happens only after the batch has
        // ended.
        foreach (var failedSpriteDefId in failedSpriteIds)
            _logger.LogWarning($"Sprite '{failedSpriteDefId}' has not been registered.");
    }
    
    /// <summary>
    /// Returns false when no entity has a DebugFlag; it is true only when the flag exists and
    /// Enabled is true.
    /// </summary>
    private bool IsDebugEnabled(World world)
    {
        return world.EntitiesWith<DebugFlag>().FirstOrDefault()?.Get<DebugFlag>()?.Enabled == true;
    }

    /// <summary>
    /// XNA's Intersects uses strict comparisons, so rects that only share an edge count as not
    /// visible.
    /// </summary>
    private bool IsVisible(Rectangle spriteRectOnScreen, Rectangle visibleRect)
    {
        return visibleRect.Intersects(spriteRectOnScreen);
    }
    
    /// <summary>
    /// Treats the position as the top-left corner and uses the frame size as given, without the
    /// sprite's scale or rotation.
    /// </summary>
    private bool IsVisible(Position pos, int frameWidth, int frameHeight, Rectangle visibleRect)
    {
        var spriteRectOnScreen = new Rectangle(
            pos.X,
            pos.Y,
            frameWidth,
            frameHeight
        );
        return visibleRect.Intersects(spriteRectOnScreen);
    }

    /// <summary>
    /// Draws a sprite immediately into a screen rect. It passes the same rect as both the full and
    /// the trimmed rect, so the whole atlas frame is used. The sprite is drawn first and the fog
    /// second, so the overlay lies on top.
    /// </summary>
    private void RenderSprite(
        Sprite sprite,
        Rectangle fullSpriteRectOnScreen,
        Rectangle frameRectInAtlas,
        Func<bool> fogPredicate /* should return true if should apply black tint */)
    {
        MakeSpriteRenderers(
            sprite: sprite,
            fullSpriteRectOnScreen: fullSpriteRectOnScreen,
            trimmedSpriteRectOnScreen: fullSpriteRectOnScreen,
            fullFrameRectInAtlas: frameRectInAtlas,
            fogPredicate: fogPredicate,
            spriteRenderer: out var spriteRenderer,
            fogRenderer: out var fogRenderer
        );

        spriteRenderer();
        fogRenderer?.Invoke();
    }

    /// <summary>
    /// Builds the same sprite and fog closures as RenderSprite, but stores them in the bucket for
    /// zIndex instead of drawing them. They only run when RenderDeferredSpritesOrdered flushes the
    /// buckets, which must happen before _spriteBatch.End.
    /// </summary>
    private void DeferRenderSpriteOrdered(
        Sprite sprite,
        Rectangle fullSpriteRectOnScreen,
        Rectangle trimmedSpriteRectOnScreen,
        Rectangle fullFrameRectInAtlas,
        Func<bool> fogPredicate,
        int zIndex,
        Dictionary<int, List<Action>> orderedRenderers)
    {
        MakeSpriteRenderers(
            sprite: sprite,
            fullSpriteRectOnScreen: fullSpriteRectOnScreen,
            trimmedSpriteRectOnScreen: trimmedSpriteRectOnScreen,
            fullFrameRectInAtlas: fullFrameRectInAtlas,
            fogPredicate: fogPredicate,
            spriteRenderer: out var spriteRenderer,
            fogRenderer: out var fogRenderer
        );
        
        // Creates the bucket on the first use of a z value.
        if (!orderedRenderers.ContainsKey(zIndex))
            orderedRenderers[zIndex] = new List<Action>();
        
        // The sprite closure is added before its fog closure, so the fog covers the sprite when
        // the bucket is flushed.
        orderedRenderers[zIndex].Add(spriteRenderer);
        if (fogRenderer != null)
            orderedRenderers[zIndex].Add(fogRenderer);
    }

    /// <summary>
    /// Computes the draw parameters once and captures them in closures. The fog closure stretches
    /// the solid pixel over the trimmed screen rect without rotating it.
    /// </summary>
    private void MakeSpriteRenderers(
        Sprite sprite,
        Rectangle fullSpriteRectOnScreen,
        Rectangle trimmedSpriteRectOnScreen,
        Rectangle fullFrameRectInAtlas,
        Func<bool> fogPredicate,
        out Action spriteRenderer,
        out Action? fogRenderer)
    {
        CalculateDrawingParameters(sprite, fullSpriteRectOnScreen, trimmedSpriteRectOnScreen, fullFrameRectInAtlas,
            out var targetTopLeft,
            out var scale,
            out var trimmedFrameRectInAtlas);
            
        spriteRenderer = () => _spriteBatch.Draw(
            _textureAtlas.BakedTexture,
            targetTopLeft,
            trimmedFrameRectInAtlas,
            Color.White,
            sprite.Rotation,
            Vector2.Zero,
            scale,
            SpriteEffects.None,
            0
        );

        // The predicate is evaluated here, when the renderers are built, not later when the
        // closures run.
        if (fogPredicate())
        {
            fogRenderer = () => _spriteBatch.Draw(
                _solid.Value,
                trimmedSpriteRectOnScreen,
                Color.Black * 0.5f
            );
        }
        else
            fogRenderer = null;
    }
    
    /// <summary>
    /// Keys are visited in ascending order, so with buckets 2 and 0, all of floor 0 is drawn before
    /// floor 2 and higher floors end up on top. Inside a bucket, closures run in the order they
    /// were added.
    /// </summary>
    private void RenderDeferredSpritesOrdered(Dictionary<int, List<Action>> orderedRenderers)
    {
        foreach (var zIndex in orderedRenderers.Keys.OrderBy(k => k))
        {
            foreach (var renderer in orderedRenderers[zIndex])
            {
                renderer();
            }
        }
    }
    
    /// <summary>
    /// Draws at a point using the sprite's own Scale and Rotation, with the rotation around the
    /// top-left corner. This overload does not compute scale from a rect.
    /// </summary>
    private void RenderSprite(
        Sprite sprite,
        Vector2 spritePositionOnScreen,
        Rectangle frameRectInAtlas,
        Func<bool> fogPredicate /* should return true if should apply black tint */)
    {
        _spriteBatch.Draw(
            _textureAtlas.BakedTexture,
            spritePositionOnScreen,
            frameRectInAtlas,
            Color.White,
            sprite.Rotation,
            Vector2.Zero,
            sprite.Scale,
            SpriteEffects.None,
            0
        );


        // The fog here redraws the same atlas frame tinted black at half alpha, so the darkening
        // follows the sprite's shape and its transparent pixels stay clear.
        if (fogPredicate())
        {
            _spriteBatch.Draw(
                _textureAtlas.BakedTexture,
                spritePositionOnScreen,
                frameRectInAtlas,
                Color.Black * 0.5f,
                sprite.Rotation,
                Vector2.Zero,
                sprite.Scale,
                SpriteEffects.None,
                0
            );
        }
    }
    
    /// <summary>
    /// SpriteBatch rotates around the origin, which is Vector2.Zero here, so the draw position must
    /// be the corner of the screen rect that ends up top-left after rotation. Example: at Rotate90 a
    /// rect at X=0 with Width=96 is drawn from (96, 0).
    /// </summary>
    private static void CalculateDrawingParameters(
        Sprite sprite,
        Rectangle fullSpriteRectOnScreen,
        Rectangle trimmedSpriteRectOnScreen,
        Rectangle fullFrameRectInAtlas,
        out Vector2 targetTopLeft,
        out Vector2 scale,
        out Rectangle trimmedFrameRectInAtlas)
    {
        // Calculate targetTopLeft
        targetTopLeft = sprite.Rotation.Mode switch
        {
            RotationValue.RotationMode.None => new Vector2(fullSpriteRectOnScreen.X, fullSpriteRectOnScreen.Y),
            RotationValue.RotationMode.Rotate90 => new Vector2(fullSpriteRectOnScreen.X + fullSpriteRectOnScreen.Width,
                fullSpriteRectOnScreen.Y),
            RotationValue.RotationMode.Rotate180 => new Vector2(fullSpriteRectOnScreen.X + fullSpriteRectOnScreen.Width,
                fullSpriteRectOnScreen.Y + fullSpriteRectOnScreen.Height),
            RotationValue.RotationMode.Rotate270 => new Vector2(fullSpriteRectOnScreen.X,
                fullSpriteRectOnScreen.Y + fullSpriteRectOnScreen.Height),
            _ => throw new ArgumentOutOfRangeException(nameof(sprite), "Custom rotation of sprite is not supported!")
        };

        // Calculate scale
        scale = sprite.Rotation.Mode switch
        {
            RotationValue.RotationMode.None or RotationValue.RotationMode.Rotate180 => new Vector2(
                (float)fullSpriteRectOnScreen.Width / fullFrameRectInAtlas.Width,
                (float)fullSpriteRectOnScreen.Height / fullFrameRectInAtlas.Height),
            RotationValue.RotationMode.Rotate90 or RotationValue.RotationMode.Rotate270 => new Vector2(
                (float)fullSpriteRectOnScreen.Width / fullFrameRectInAtlas.Height,
                (float)fullSpriteRectOnScreen.Height / fullFrameRectInAtlas.Width),
            _ => throw new ArgumentOutOfRangeException(nameof(sprite), "Custom rotation of sprite is not supported!")
        };

        // Calculate trimmedFrameRectInAtlas
        if (trimmedSpriteRectOnScreen != fullSpriteRectOnScreen)
        {
            // Calculate offsets for trimming
            var offsetLeft = trimmedSpriteRectOnScreen.X - fullSpriteRectOnScreen.X;
            // The offsets give how far each edge of the trimmed screen rect lies inside the full
            // one. Dividing an offset by the scale converts it from screen units to atlas pixels.
            var offsetTop = trimmedSpriteRectOnScreen.Y - fullSpriteRectOnScreen.Y;
            var offsetRight = fullSpriteRectOnScreen.Right - trimmedSpriteRectOnScreen.Right;
            var offsetBottom = fullSpriteRectOnScreen.Bottom - trimmedSpriteRectOnScreen.Bottom;

            // Adjust trimmedFrameRectInAtlas based on rotation mode
            switch (sprite.Rotation.Mode)
            {
                // Example: full rect (0,0,96,32), atlas frame width 48, scale (2,2), trimmed rect
                // (10,0,86,32). offsetLeft is 10, so the atlas X moves by 5 and the width shrinks
                // to 43, and the draw point moves 10 units right.
                case RotationValue.RotationMode.None:
                    trimmedFrameRectInAtlas = new Rectangle(
                        fullFrameRectInAtlas.X + (int)(offsetLeft / scale.X),
                        fullFrameRectInAtlas.Y + (int)(offsetTop / scale.Y),
                        fullFrameRectInAtlas.Width - (int)((offsetLeft + offsetRight) / scale.X),
                        fullFrameRectInAtlas.Height - (int)((offsetTop + offsetBottom) / scale.Y)
                    );

                    targetTopLeft += new Vector2(offsetLeft, offsetTop);
                    break;

                // At Rotate90 the code takes the atlas X trim from the screen top offset and the
                // atlas Y trim from the screen right offset. Scale example: a 32x96 screen rect
                // with a 192x32 frame gives pre-swap factors (1, 0.5). After the swap at the end
                // the scale is (0.5, 1), which scales the frame to 96x32 before rotating it to
                // 32x96.
                case RotationValue.RotationMode.Rotate90:
                    trimmedFrameRectInAtlas = new Rectangle(
                        fullFrameRectInAtlas.X + (int)(offsetTop / scale.Y),
                        fullFrameRectInAtlas.Y + (int)(offsetRight / scale.X),
                        fullFrameRectInAtlas.Width - (int)((offsetTop + offsetBottom) / scale.Y),
                        fullFrameRectInAtlas.Height - (int)((offsetLeft + offsetRight) / scale.X)
                    );

                    targetTopLeft += new Vector2(offsetLeft, offsetTop);
                    break;

                // At Rotate180 both axes are reversed, so the right and bottom screen offsets trim
                // the atlas left and top. The anchor is the bottom-right corner, so it moves back
                // by those two offsets.
                case RotationValue.RotationMode.Rotate180:
                    trimmedFrameRectInAtlas = new Rectangle(
                        fullFrameRectInAtlas.X + (int)(offsetRight / scale.X),
                        fullFrameRectInAtlas.Y + (int)(offsetBottom / scale.Y),
                        fullFrameRectInAtlas.Width - (int)((offsetLeft + offsetRight) / scale.X),
                        fullFrameRectInAtlas.Height - (int)((offsetTop + offsetBottom) / scale.Y)
                    );

                    targetTopLeft += new Vector2(-offsetRight, -offsetBottom);
                    break;

                // At Rotate270 the atlas X trim comes from the bottom offset and the atlas Y trim
                // from the left offset, and the anchor moves the same way as at Rotate180.
                case RotationValue.RotationMode.Rotate270:
                    trimmedFrameRectInAtlas = new Rectangle(
                        fullFrameRectInAtlas.X + (int)(offsetBottom / scale.Y),
                        fullFrameRectInAtlas.Y + (int)(offsetLeft / scale.X),
                        fullFrameRectInAtlas.Width - (int)((offsetTop + offsetBottom) / scale.Y),
                        fullFrameRectInAtlas.Height - (int)((offsetLeft + offsetRight) / scale.X)
                    );

                    targetTopLeft += new Vector2(-offsetRight, -offsetBottom);
                    break;

                default:
                    throw new NotSupportedException($"Rotation angle {sprite.Rotation} is not supported for trimming.");
            }
        }
        else
        {
            // When the rects are equal, the whole atlas frame is drawn.
            trimmedFrameRectInAtlas = fullFrameRectInAtlas;
        }

        // The factors above are per screen axis; SpriteBatch scales the frame before rotating it.
        if (sprite.Rotation.Mode is RotationValue.RotationMode.Rotate90 or RotationValue.RotationMode.Rotate270)
            scale = new Vector2(scale.Y, scale.X);
    }

    /// <summary>
    /// Each Init method creates its provider, attaches it to the overlay entity and keeps the
    /// reference, so that Draw can write into it.
    /// </summary>
    private void InitCameraStateDebugLinesComponent()
    {
        _cameraStateDebugLinesComponent = new CameraStateDebugLinesComponent();
        _debugOverlay.Add(_cameraStateDebugLinesComponent);
    }

    /// <summary>
    /// Its count is set on every Draw whether or not debug is on.
    /// </summary>
    private void InitEntitiesRenderedDebugLineComponent()
    {
        _entitiesRenderedDebugLineComponent = new EntitiesRenderedDebugLineComponent();
        _debugOverlay.Add(_entitiesRenderedDebugLineComponent);
    }

    /// <summary>
    /// FPS keeps its default of 0 until UpdateFps first reaches one second.
    /// </summary>
    private void InitFpsDebugLineComponent()
    {
        _fpsDebugLineComponent = new FpsDebugLineComponent();
        _debugOverlay.Add(_fpsDebugLineComponent);
    }

    /// <summary>
    /// Example: 62 frames counted when the stopwatch reads 1016 ms gives 62 × 1000 / 1016 ≈ 61.0.
    /// The counter and the stopwatch then restart, so the readout changes about once per second.
    /// </summary>
    private void UpdateFps()
    {
        _frameCounter++;

        if (_frameTimer.ElapsedMilliseconds >= 1000)
        {
            // The float cast comes before the multiply and divide, so the fractional part of the
            // rate is kept.
            _fpsDebugLineComponent.FPS = (float)_frameCounter * 1000 / _frameTimer.ElapsedMilliseconds;
            _frameCounter = 0;
            _frameTimer.Restart();
        }
    }
    
    /// <summary>
    /// Each 128-unit cell gets a top line and a left line made by stretching the solid pixel. The
    /// thickness is 1 / zoom world units, so at zoom 2 a line is 0.5 units, which is one screen
    /// pixel. Every map cell is drawn, whether or not it is in view.
    /// </summary>
    private void RenderDebugTileGrid(World world, Rectangle bounds, float curZoom)
    {
        var lineWidth = 1 / curZoom;
        
        for (var x = 0; x < world.Map.Width; x++)
        {
            for (var y = 0; y < world.Map.Height; y++)
            {
                _spriteBatch.Draw(_solid.Value, new Vector2 { X = x * 128, Y = y * 128 }, null, Color.White, 0, Vector2.Zero,
                    new Vector2 { X = 128, Y = lineWidth }, SpriteEffects.None, 0);
                _spriteBatch.Draw(_solid.Value, new Vector2 { X = x * 128, Y = y * 128 }, null, Color.White, 0, Vector2.Zero,
                    new Vector2 { X = lineWidth, Y = 128 }, SpriteEffects.None, 0);
            }
        }
    }

    /// <summary>
    /// Draws every entity that has both Position and Sprite, leaving out floor- and wall-tagged
    /// ones because those have their own passes. Entities on other floors are still drawn, but
    /// fogged.
    /// </summary>
    private void RenderRegularEntities(World world, Camera2D camera, Rectangle bounds, ISet<NamespacedId> failedSpriteIds)
    {
        uint entitiesRendered = 0;
        // Reused as the out target of every TryGet call in the loop.
        var spriteBounds = default(PenalTycoon.Core.Geometry.Rectangle);
        
        foreach (var entity in world.EntitiesWith<Position, Sprite>().Without<FloorTag>().Without<WallTag>())
        {
            var pos = entity.Get<Position>();
            var sprite = entity.Get<Sprite>();
            if (!_textureAtlas.TryGet(sprite.SpriteId, out spriteBounds))
            {
                failedSpriteIds.Add(sprite.SpriteId);
                continue;
            }

            var frameRectInAtlas = new Rectangle(
                (int)spriteBounds.X,
                (int)spriteBounds.Y,
                (int)spriteBounds.Width,
                (int)spriteBounds.Height
            );

            // Culls using the atlas frame size at the position, which matches the drawn size only
            // when the sprite's scale is 1 and it is not rotated.
            if (!IsVisible(pos, frameRectInAtlas.Width, frameRectInAtlas.Height, bounds)) continue;
            // No clipping for non-map tiles (there might be some with weird texture padding I'm too lazy to take care of)
            
            RenderSprite(
                sprite: sprite,
                spritePositionOnScreen: new Vector2(pos.X, pos.Y),
                frameRectInAtlas: frameRectInAtlas,
                fogPredicate: () => pos.Floor != camera.Floor
            );

            // Counts only entities that had an atlas frame and passed culling.
            entitiesRendered++;
        }

        _entitiesRenderedDebugLineComponent.EntitiesRendered = entitiesRendered;
    }

    /// <summary>
    /// Visits every map cell, asks the map for the tile visible from the camera's floor, and draws
    /// it stretched over the cell. A tile whose own floor differs from the camera's is fogged.
    /// </summary>
    private void RenderFloorTiles(
        World world,
        Camera2D camera,
        Rectangle bounds,
        ISet<NamespacedId> failedSpriteDefs)
    {
        var invalidFloorTiles = new HashSet<Entity>();
        uint tilesRendered = 0;
        var spriteBounds = default(PenalTycoon.Core.Geometry.Rectangle);
        
        // Render floor tiles for the current floor
        for (var x = 0; x < world.Map.Width; x++)
        {
            for (var y = 0; y < world.Map.Height; y++)
            {
                // Render floor cells a little larger than normal tiles
                var tileBoundsRect = new Rectangle(x * 128, y * 128, 128, 128);
                // Together with the width and height changes, this makes the rect 129 units wide
                // starting one unit to the left. Cell 1 covers 127..256 instead of 128..256, so
                // neighbouring tiles overlap by one unit.
                tileBoundsRect.X -= 1;
                tileBoundsRect.Y -= 1;
                tileBoundsRect.Width += 1;
                tileBoundsRect.Height += 1;

                // Culling happens before any component lookup, so cells outside the view cost only
                // this test.
                if (!IsVisible(tileBoundsRect, bounds)) continue;
                
                // Get visible tile for current camera floor
                var visibleTile = world.Map.GetVisibleTileForFloor(x, y, camera.Floor);
                
                // Make sure it has all required sprites and components
                if (!visibleTile.Has<Sprite>() || !visibleTile.Has<Position>())
                {
                    // Tiles without Sprite or Position go into a set and are warned about once
                    // each after the loop.
                    invalidFloorTiles.Add(visibleTile);
                    continue;
                }

                var visibleTileSprite = visibleTile.Get<Sprite>();
                // The floor is copied to a local so that the fog lambda compares plain integers.
                var visibleTileFloor = visibleTile.Get<Position>().Floor;
                
                if (!_textureAtlas.TryGet(visibleTileSprite.SpriteId, out spriteBounds))
                {
                    failedSpriteDefs.Add(visibleTileSprite.SpriteId);
                    continue;
                }

                var frameRectInAtlas = new Rectangle(
                    (int)spriteBounds.X,
                    (int)spriteBounds.Y,
                    (int)spriteBounds.Width,
                    (int)spriteBounds.Height
                );
               
                // The rect overload computes the scale as the screen rect size over the frame
                // size, so the frame fills the enlarged 129-unit rect.
                RenderSprite(
                    sprite: visibleTileSprite,
                    fullSpriteRectOnScreen: tileBoundsRect,
                    frameRectInAtlas: frameRectInAtlas, 
                    fogPredicate: () => visibleTileFloor != camera.Floor
                );

                tilesRendered++;
            }
        }
        
        // Set even when nothing was drawn, so a value of 0 means every tile was culled or skipped.
        _tilesRenderedDebugLineComponent.TilesRendered = tilesRendered;

        foreach (var invalidTile in invalidFloorTiles)
            _logger.LogWarning($"Floor tile entity '{invalidTile}' could not been rendered.");
    }

    /// <summary>
    /// Unlike tiles and entities, zones on other floors are skipped, not fogged. A zone needs
    /// Position, Size and Text. Its label is scaled to fit the zone width minus 16 units of
    /// padding, clamped, then centred.
    /// </summary>
    private void RenderLabelledZones(
        World world,
        Camera2D camera,
        Rectangle bounds,
        SpriteFont font)
    {
        foreach (var zone in world.EntitiesWith<LabelledZoneTag>())
        {
            if (!zone.Has<Position>() || !zone.Has<Size>() || !zone.Has<Text>()) continue;

            var pos = zone.Get<Position>();
            if (pos.Floor != camera.Floor) continue;
            var size = zone.Get<Size>();
            if (!IsVisible(pos, size.Width, size.Height, bounds)) continue;

            var zoneLabel = zone.Get<Text>().Content;

            // Calculate dynamic font scale size
            var horizontalPadding = 16f;
            // Example: a zone 256 wide has a target of 240. A label measuring 120 then gets scale
            // 2.0, its width becomes 240, and it starts 8 units in from pos.X.
            var maxTextWidth = size.Width - horizontalPadding;
            var scale = ComputeScaleToFitWidth(font, zoneLabel, maxTextWidth);
            // Long labels stop shrinking at 0.5 and can spill past the zone, and short labels stop
            // growing at 3. The clamp also turns a negative scale from a zone narrower than 16
            // into 0.5.
            scale = MathHelper.Clamp(scale, 0.5f, 3f);
            
            var textSize = font.MeasureString(zoneLabel) * scale;
            
            // Center inside zone entity
            var textPos = new Vector2(
                pos.X + (size.Width - textSize.X) / 2f,
                pos.Y + (size.Height - textSize.Y) / 2f
            );

            // The label is drawn as black at half alpha.
            _spriteBatch.DrawString(
                spriteFont: font,
                text: zoneLabel,
                position: textPos,
                color: new Color(Color.Black, 0.5f),
                rotation: 0f,
                origin: Vector2.Zero,
                scale: scale,
                effects: SpriteEffects.None,
                layerDepth: 0f
            );
        }
    }
    
    /// <summary>
    /// Returns 1 for null or empty text, and for a measured width near zero, so there is no
    /// division by zero. Otherwise it returns the target width over the measured width.
    /// </summary>
    private static float ComputeScaleToFitWidth(SpriteFont font, string text, float targetWidth)
    {
        if (string.IsNullOrEmpty(text))
            return 1f;

        var originalSize = font.MeasureString(text);
        if (originalSize.X <= 0.0001f)
            return 1f;

        return targetWidth / originalSize.X;
    }

    /// <summary>
    /// For each cell, takes the top and left walls visible from the camera's floor, lays each out
    /// by its orientation, records the junctions at its two end corners, and queues it by its
    /// floor. It then queues a 32x32 square for each recorded corner and flushes all queued draws
    /// in floor order.
    /// </summary>
    private void RenderWalls(
        World world,
        Camera2D camera,
        Rectangle bounds,
        ISet<NamespacedId> failedSpriteIds)
    {
        var invalidWalls = new HashSet<Entity>();
        // Keyed by corner (tile x, tile y) and floor. The value ORs together every wall arm that
        // meets at that corner and keeps the sprite set of the last wall that touched it.
        var crosspoints = new Dictionary<(int x, int y, int z), (WallsCrosspoint walls, WallSprites sprites)>();
        
        uint wallSegmentsRendered = 0;
        var orderedRenderers = new Dictionary<int, List<Action>>();
        var spriteBounds = default(PenalTycoon.Core.Geometry.Rectangle);

        for (var x = 0; x < world.Map.Width; x++)
        {
            for (var y = 0; y < world.Map.Height; y++)
            {
                var upWall = world.Map.GetVisibleTileWallForFloor(x, y, camera.Floor, WallDirection.Top);
                var leftWall = world.Map.GetVisibleTileWallForFloor(x, y, camera.Floor, WallDirection.Left);

                // A cell can add zero, one or two walls; both the top and left lookups may return
                // null.
                var walls = new List<Entity>();
                if (upWall != null) walls.Add(upWall);
                if (leftWall != null) walls.Add(leftWall);

                // Walls without WallSprites or Orientation are recorded as invalid and skipped.
                // They add no crosspoints.
                foreach (var wall in walls)
                {
                    if (!wall.Has<WallSprites>() || !wall.Has<Orientation>())
                    {
                        invalidWalls.Add(wall);
                        continue;
                    }

                    var wallSprites = wall.Get<WallSprites>();
                    var defId = wallSprites.Id;
                    var orientation = wall.Get<Orientation>().WallOrientation;

                    // Define sizes and offsets
                    var baseWidth = orientation switch
                    {
                        WallOrientation.Horizontal => 96,
                        WallOrientation.Vertical => 32,
                        _ => -1
                    };
                    // -1 marks an orientation that has no fixed size here.
                    var baseHeight = orientation switch
                    {
                        WallOrientation.Horizontal => 32,
                        WallOrientation.Vertical => 96,
                        _ => -1
                    };
                    
                    // Worked layout for the cell at x=3, y=5: a horizontal wall is 96x32 at (400,
                    // 624), spanning 400..496 and centred on the line y=640. A vertical wall is
                    // 32x96 at (368, 656). Each end leaves 16 units free for the corner squares.
                    var offsetX = orientation switch
                    {
                        WallOrientation.Horizontal => 16,
                        WallOrientation.Vertical => -16,
                        _ => 0
                    };
                    var offsetY = orientation switch
                    {
                        WallOrientation.Horizontal => -16,
                        WallOrientation.Vertical => 16,
                        _ => 0
                    };

                    // The rect is in world units, the same space as the visible bounds.
                    var fullWallBounds = new Rectangle(
                        x * 128 + offsetX,
                        y * 128 + offsetY,
                        baseWidth,
                        baseHeight
                    );

                    // A wall outside the view is skipped before any junction work, so it
                    // contributes nothing to crosspoints.
                    if (!IsVisible(fullWallBounds, bounds)) continue;

                    var sprite = wallSprites.GetSprite(orientation);
                    if (!_textureAtlas.TryGet(sprite.SpriteId, out spriteBounds))
                    {
                        failedSpriteIds.Add(sprite.SpriteId);
                        continue;
                    }

                    var fullSpriteRectInAtlas = new Rectangle(
                        (int)spriteBounds.X,
                        (int)spriteBounds.Y,
                        (int)spriteBounds.Width,
                        (int)spriteBounds.Height
                    );

                    // The atlas frame size replaces the -1 sizes.
                    if (baseWidth < 0) baseWidth = fullSpriteRectInAtlas.Width;
                    if (baseHeight < 0) baseHeight = fullSpriteRectInAtlas.Height;
                    
                    // The wall's own floor is used both as the crosspoint z and as the draw-order
                    // bucket.
                    var floorZ = wall.Get<Position>().Floor;
                    
                    // Calculate crosspoints
                    if (orientation == WallOrientation.Horizontal)
                    {
                        // The left end of a horizontal wall is corner (x, y) and the right end is
                        // (x+1, y). A vertical wall in the cell above that touches an end adds Up,
                        // one in the current cell adds Down, and a top wall in the cell to the
                        // left or right adds Left or Right.
                        var fullAttachments_left = HorizontalWallJunction.None;
                        var fullAttachments_right = HorizontalWallJunction.None;

                        if (y > 0)
                        {
                            // These neighbour checks use GetExactTileWallForFloor, while the walls
                            // being drawn come from GetVisibleTileWallForFloor.
                            var above_left = world.Map.GetExactTileWallForFloor(x, y - 1, camera.Floor, WallDirection.Left) != null
                                ? HorizontalWallJunction.Up
                                : HorizontalWallJunction.None;
                            var above_right = world.Map.GetExactTileWallForFloor(x, y - 1, camera.Floor, WallDirection.Right) != null
                                ? HorizontalWallJunction.Up
                                : HorizontalWallJunction.None;

                            fullAttachments_left |= above_left;
                            fullAttachments_right |= above_right;
                        }

                        var curLevel_left = world.Map.GetExactTileWallForFloor(x, y, camera.Floor, WallDirection.Left) != null
                            ? HorizontalWallJunction.Down
                            : HorizontalWallJunction.None;
                        var curLevel_right = world.Map.GetExactTileWallForFloor(x, y, camera.Floor, WallDirection.Right) != null
                            ? HorizontalWallJunction.Down
                            : HorizontalWallJunction.None;

                        fullAttachments_left |= curLevel_left;
                        fullAttachments_right |= curLevel_right;

                        if (x > 0)
                        {
                            var left_up = world.Map.GetExactTileWallForFloor(x - 1, y, camera.Floor, WallDirection.Top) != null
                                ? HorizontalWallJunction.Left
                                : HorizontalWallJunction.None;
                            fullAttachments_left |= left_up;
                        }

                        if (x < world.Map.Width - 1)
                        {
                            var right_up = world.Map.GetExactTileWallForFloor(x + 1, y, camera.Floor, WallDirection.Top) != null
                                ? HorizontalWallJunction.Right
                                : HorizontalWallJunction.None;
                            fullAttachments_right |= right_up;
                        }
                        
                        // Add crosspoints
                        if (fullAttachments_left != HorizontalWallJunction.None)
                        {
                            // The left corner always gets a Right arm, because this wall extends
                            // right from it. The else branch does the same, so even a wall with no
                            // neighbours gets end caps. Example: a lone wall at (3,5) marks (3,5)
                            // with Right and (4,5) with Left.
                            AddWallToCrosspoint(crosspoints, x, y, floorZ, WallsCrosspoint.Right, wallSprites);

                            if ((fullAttachments_left & HorizontalWallJunction.Up) != 0)
                                AddWallToCrosspoint(crosspoints, x, y, floorZ, WallsCrosspoint.Top, wallSprites);
                            
                            if ((fullAttachments_left & HorizontalWallJunction.Down) != 0)
                                AddWallToCrosspoint(crosspoints, x, y, floorZ, WallsCrosspoint.Bottom, wallSprites);
                            
                            // A horizontal wall continuing on the left makes this corner a
                            // straight Horizontal pass-through.
                            if ((fullAttachments_left & HorizontalWallJunction.Left) != 0)
                                AddWallToCrosspoint(crosspoints, x, y, floorZ, WallsCrosspoint.Horizontal, wallSprites);
                        }
                        else
                            AddWallToCrosspoint(crosspoints, x, y, floorZ, WallsCrosspoint.Right, wallSprites);


                        if (fullAttachments_right != HorizontalWallJunction.None)
                        {
                            // The right corner sits one cell over, at x+1, and gets a Left arm.
                            AddWallToCrosspoint(crosspoints, x + 1, y, floorZ, WallsCrosspoint.Left, wallSprites);

                            if ((fullAttachments_right & HorizontalWallJunction.Up) != 0)
                                AddWallToCrosspoint(crosspoints, x + 1, y, floorZ, WallsCrosspoint.Top, wallSprites);
                            
                            if ((fullAttachments_right & HorizontalWallJunction.Down) != 0)
                                AddWallToCrosspoint(crosspoints, x + 1, y, floorZ, WallsCrosspoint.Bottom, wallSprites);
                            
                            if ((fullAttachments_right & HorizontalWallJunction.Right) != 0)
                                AddWallToCrosspoint(crosspoints, x + 1, y, floorZ, WallsCrosspoint.Horizontal, wallSprites);
                        }
                        else
                            AddWallToCrosspoint(crosspoints, x + 1, y, floorZ, WallsCrosspoint.Left, wallSprites);
                    }
                    else if (orientation == WallOrientation.Vertical)
                    {
                        // The top end of a vertical wall is corner (x, y) and the bottom end is
                        // (x, y+1). Top or bottom walls in the left cell add Left, those in this
                        // cell add Right, and left walls in the cells above or below add Up or
                        // Down.
                        var fullAttachments_up = VerticalWallJunction.None;
                        var fullAttachments_down = VerticalWallJunction.None;

                        if (x > 0)
                        {
                            var left_up = world.Map.GetExactTileWallForFloor(x - 1, y, camera.Floor, WallDirection.Top) != null
                                ? VerticalWallJunction.Left
                                : VerticalWallJunction.None;
                            var left_down = world.Map.GetExactTileWallForFloor(x - 1, y, camera.Floor, WallDirection.Bottom) != null
                                ? VerticalWallJunction.Left
                                : VerticalWallJunction.None;

                            fullAttachments_up |= left_up;
                            fullAttachments_down |= left_down;
                        }

                        var curLevel_up = world.Map.GetExactTileWallForFloor(x, y, camera.Floor, WallDirection.Top) != null
                            ? VerticalWallJunction.Right
                            : VerticalWallJunction.None;
                        var curLevel_down = world.Map.GetExactTileWallForFloor(x, y, camera.Floor, WallDirection.Bottom) != null
                            ? VerticalWallJunction.Right
                            : VerticalWallJunction.None;

                        fullAttachments_up |= curLevel_up;
                        fullAttachments_down |= curLevel_down;

                        if (y > 0)
                        {
                            var up_left = world.Map.GetExactTileWallForFloor(x, y - 1, camera.Floor, WallDirection.Left) != null
                                ? VerticalWallJunction.Up
                                : VerticalWallJunction.None;
                            fullAttachments_up |= up_left;
                        }

                        if (y < world.Map.Height - 1)
                        {
                            var down_left = world.Map.GetExactTileWallForFloor(x, y + 1, camera.Floor, WallDirection.Left) != null
                                ? VerticalWallJunction.Down
                                : VerticalWallJunction.None;
                            fullAttachments_down |= down_left;
                        }
                        
                        // Add crosspoints
                        if (fullAttachments_up != VerticalWallJunction.None)
                        {
                            // The top corner always gets a Bottom arm, because the wall extends
                            // down from it. The else branch gives a lone wall its cap the same
                            // way.
                            AddWallToCrosspoint(crosspoints, x, y, floorZ, WallsCrosspoint.Bottom, wallSprites);

                            if ((fullAttachments_up & VerticalWallJunction.Right) != 0)
                                AddWallToCrosspoint(crosspoints, x, y, floorZ, WallsCrosspoint.Right, wallSprites);
                            
                            if ((fullAttachments_up & VerticalWallJunction.Left) != 0)
                                AddWallToCrosspoint(crosspoints, x, y, floorZ, WallsCrosspoint.Left, wallSprites);
                            
                            // A vertical wall continuing above makes this corner a straight
                            // Vertical pass-through.
                            if ((fullAttachments_up & VerticalWallJunction.Up) != 0)
                                AddWallToCrosspoint(crosspoints, x, y, floorZ, WallsCrosspoint.Vertical, wallSprites);
                        }
                        else
                            AddWallToCrosspoint(crosspoints, x, y, floorZ, WallsCrosspoint.Bottom, wallSprites);


                        if (fullAttachments_down != VerticalWallJunction.None)
                        {
                            // The bottom corner is at y+1 and gets a Top arm.
                            AddWallToCrosspoint(crosspoints, x, y + 1, floorZ, WallsCrosspoint.Top, wallSprites);

                            if ((fullAttachments_down & VerticalWallJunction.Right) != 0)
                                AddWallToCrosspoint(crosspoints, x, y + 1, floorZ, WallsCrosspoint.Right, wallSprites);
                            
                            if ((fullAttachments_down & VerticalWallJunction.Left) != 0)
                                AddWallToCrosspoint(crosspoints, x, y + 1, floorZ, WallsCrosspoint.Left, wallSprites);
                            
                            if ((fullAttachments_down & VerticalWallJunction.Down) != 0)
                                AddWallToCrosspoint(crosspoints, x, y + 1, floorZ, WallsCrosspoint.Vertical, wallSprites);
                        }
                        else
                            AddWallToCrosspoint(crosspoints, x, y + 1, floorZ, WallsCrosspoint.Top, wallSprites);
                    }
                    else
                    {
                        // Any other orientation is logged as invalid and is never queued for
                        // drawing.
                        invalidWalls.Add(wall);
                        continue;
                    }
                    
                    // Queue rendering order depending on floor height
                    DeferRenderSpriteOrdered(
                        sprite: sprite,
                        fullSpriteRectOnScreen: fullWallBounds,
                        trimmedSpriteRectOnScreen: fullWallBounds,
                        fullFrameRectInAtlas: fullSpriteRectInAtlas,
                        fogPredicate: () => floorZ != camera.Floor,
                        zIndex: floorZ,
                        orderedRenderers: orderedRenderers
                    );
                    // Counts walls that were queued; a wall is counted before it is actually drawn
                    // at flush time.
                    wallSegmentsRendered++;
                }
            }
        }
        
        // Crosspoints are rendered as 32x32 squares
        foreach (var kvp in crosspoints)
        {
            crosspoints.Remove(kvp.Key);
            
            // The key parts are corner coordinates in tiles; z is the floor the crosspoint belongs
            // to.
            var x = kvp.Key.x;
            var y = kvp.Key.y;
            var z = kvp.Key.z;
            
            var crosspoint = kvp.Value.walls;
            var wallSprites = kvp.Value.sprites;

            // GetSprite picks the junction sprite from the combined arm flags, using the sprite
            // set of the last wall that touched this corner.
            var sprite = wallSprites.GetSprite(crosspoint);
            if (!_textureAtlas.TryGet(sprite.SpriteId, out spriteBounds))
            {
                failedSpriteIds.Add(sprite.SpriteId);
                continue;
            }
            
            var fullSpriteRectInAtlas = new Rectangle(
                (int)spriteBounds.X,
                (int)spriteBounds.Y,
                (int)spriteBounds.Width,
                (int)spriteBounds.Height
            );

            // The square is centred on the corner. Corner (4,5) gives (496, 624, 32, 32), which
            // fills the 496..528 gap between a wall in cell 3, ending at 496, and one in cell 4,
            // starting at 528.
            var spriteBoundsRect = new Rectangle(
                x * 128 - 16,
                y * 128 - 16,
                32,
                32
            );
            
            // Culling happens after the atlas lookup, so a missing id is reported even for corners
            // outside the view.
            if (!IsVisible(spriteBoundsRect, bounds)) continue;
            
            // Queued into the same floor bucket as the walls but after them, so junction squares
            // are drawn on top of that floor's wall segments.
            DeferRenderSpriteOrdered(
                sprite: sprite,
                fullSpriteRectOnScreen: spriteBoundsRect,
                trimmedSpriteRectOnScreen: spriteBoundsRect,
                fullFrameRectInAtlas: fullSpriteRectInAtlas,
                fogPredicate: () => camera.Floor != z,
                zIndex: z,
                orderedRenderers: orderedRenderers
            );
            // Junction squares share the wall-segment counter.
            wallSegmentsRendered++;
        }

        // Until here we write into ordered rendering buffer
        // Now lets render according to rendering order
        RenderDeferredSpritesOrdered(orderedRenderers);
        
        // By this point the ordered flush has already drawn every queued wall inside the open
        // batch.
        _wallsRenderedDebugLineComponent.WallSegmentsRendered = wallSegmentsRendered;

        foreach (var invalidWall in invalidWalls)
            _logger.LogWarning($"Wall entity '{invalidWall}' could not been rendered.");
    }

    /// <summary>
    /// Merges one arm into the entry for a corner. A new entry starts with no arms.
    /// </summary>
    private void AddWallToCrosspoint(
        Dictionary<(int x, int y, int z), (WallsCrosspoint walls, WallSprites sprites)> crosspoints,
        int x,
        int y,
        int z,
        WallsCrosspoint newWall,
        WallSprites wallSprites)
    {
        // GetValueOrDefault does not insert the entry; it is only stored by the assignment below.
        var newValue = crosspoints.GetValueOrDefault((x, y, z), (walls: WallsCrosspoint.None, sprites: wallSprites));
        newValue.walls |= newWall;
        // Only adding None can leave the flags empty, and in that case nothing is stored.
        if (newValue.walls == WallsCrosspoint.None) return;
        // The sprite set is overwritten on every call, so the last wall processed at a corner
        // decides which sprites the junction uses.
        newValue.sprites = wallSprites;
        crosspoints[(x, y, z)] = newValue;
    }

    /// <summary>
    /// Its count is written at the end of every floor pass.
    /// </summary>
    private void InitTilesRenderedDebugLineComponent()
    {
        _tilesRenderedDebugLineComponent = new TilesRenderedDebugLineComponent();
        _debugOverlay.Add(_tilesRenderedDebugLineComponent);
    }

    /// <summary>
    /// Its count is written after every ordered flush of walls and junctions.
    /// </summary>
    private void InitWallsRenderedDebugLineComponent()
    {
        _wallsRenderedDebugLineComponent = new WallsRenderedDebugLineComponent();
        _debugOverlay.Add(_wallsRenderedDebugLineComponent);
    }
}
