/*
 * Hosts the game loop. It builds an ECS world through three bootstrappers. On content load it
 * prepares a GPU texture atlas, registers debug, render, camera and overlay systems, and creates a
 * 30 by 30 map filled with the demo scene. Each frame, Update and Draw pass the elapsed seconds to
 * the world, and a resize handler keeps the back buffer and camera viewport in step with the
 * window.
 */
using System;
using Microsoft.Extensions.Logging;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PenalTycoon.Base;
using PenalTycoon.Core;
using PenalTycoon.Core.ECS;
using PenalTycoon.Core.TextureAtlasSupport;
using PenalTycoon.DefaultTextureAtlasBuilder;
using PenalTycoon.Game.Camera;
using PenalTycoon.Game.DebugTools;
using PenalTycoon.Game.DebugTools.DebugOverlay;
using PenalTycoon.MainContent;
using SkiaSharp;

namespace PenalTycoon.Game;

public class Game1 : Microsoft.Xna.Framework.Game
{
	private ILogger<Game1> _logger;
	/// <summary>
	/// Logs go to the debug provider at minimum level Debug, so Trace messages such as the frame
	/// time are dropped.
	/// </summary>
	private ILoggerFactory _loggerFactory = LoggerFactory.Create(builder => builder.AddDebug().SetMinimumLevel(LogLevel.Debug));

	private readonly GraphicsDeviceManager _graphics;
	private SpriteBatch _spriteBatch;

	private World _world;

	private TextureAtlas<Texture2D> _textureAtlas;
	private RenderSystem _renderSystem;

	private CameraComponent _cameraComponent;

	public Game1()
	{
		_logger = _loggerFactory.CreateLogger<Game1>();
		_graphics = new GraphicsDeviceManager(this);

		Content.RootDirectory = "Content";
		IsMouseVisible = true;

		Window.AllowUserResizing = true;
	}

	protected override void Initialize()
	{
		_world = new World();
		// The bootstrappers run before base.Initialize, which in MonoGame calls LoadContent.
		// Whatever they add to the world is therefore present when LoadContent fetches the atlas
		// builder system and texture holder.
		new PenalTycoon.Base.Bootstrapper().Initialize(_world);
		new PenalTycoon.MainContent.Bootstrapper().Initialize(_world);
		new DefaultTextureAtlasBuilder.Bootstrapper().Initialize(_world);

		Window.ClientSizeChanged += Window_ClientSizeChanged;

		base.Initialize();
	}

	protected override void LoadContent()
	{
		_spriteBatch = new SpriteBatch(GraphicsDevice);

		TextureAtlasCoordinator textureAtlasCoordinator = new TextureAtlasCoordinator();
		ITextureAtlasBuilderSystem textureAtlasBuilderSystem = _world.GetSystemOf<ITextureAtlasBuilderSystem>();

		_logger.LogInformation("Reading cached texture atlas...");

		TextureHolder textureHolder = _world.TextureHolder;
		// The atlas is rebuilt when the cache cannot be read or when the builder reports it out of
		// date against the current textures. Because of short-circuiting, readTextureHolder is
		// only used after a successful read.
		if (!textureAtlasCoordinator.TryReadCachedTextureAtlas(out TextureHolder? readTextureHolder, out TextureAtlas<RawImage> textureAtlas) || textureAtlasBuilderSystem.IsRebuildNeeded(textureHolder, readTextureHolder!))
		{
			_logger.LogInformation("Rebuilding texture atlas...");

			TextureAtlas<RawImage> newlyBuiltAtlas = textureAtlasBuilderSystem.BuildAtlas(_world.TextureHolder);
			_textureAtlas = TextureAtlasConverter.ConvertAtlas(GraphicsDevice, newlyBuiltAtlas);

			_logger.LogInformation("Texture atlas has been rebuilt.");
			_logger.LogInformation("Writing new texture atlas...");

			// The raw atlas is cached after conversion, so a later run can skip the build.
			textureAtlasCoordinator.WriteTextureAtlas(newlyBuiltAtlas);

			_logger.LogInformation("The new texture atlas has been cached for future use.");
		}
		else
		{
			_logger.LogInformation("Using cached texture atlas.");
			_textureAtlas = TextureAtlasConverter.ConvertAtlas(GraphicsDevice, textureAtlas);
		}

		// Source textures are cleared once the atlas is on the GPU, so code reading TextureHolder
		// after this point finds it cleared.
		_world.TextureHolder.Clear();

		// Create debug flag
		_world.CreateEntity().Add(new DebugFlag());

		// Create render system
		DebugFlagSystem debugFlagSystem = new DebugFlagSystem(_world);
		_world.AddSystem(debugFlagSystem);
		
		Entity textEntity = _world.CreateEntity();
		SpriteFont debugFont = Content.Load<SpriteFont>("DebugFont");
		_renderSystem = new RenderSystem(_loggerFactory, _spriteBatch, _textureAtlas, textEntity, debugFont);
		_world.AddSystem(_renderSystem);

		// Create some map
		_world.CreateWorldMap(30, 30, PenalTycoon.MainContent.PrefabIds.DirtTile);

		// With origin (1,1), the scene reaches column 15 and row 20, inside the 30 by 30 map.
		DemoScene.Create(_world, 1, 1);

		// Create camera
		Entity cameraEntity = _world.CreateEntity();
		// The camera takes the current viewport and map; the resize handler replaces the viewport
		// later.
		_cameraComponent = new CameraComponent(GraphicsDevice.Viewport, _world.Map);
		_cameraComponent.Camera.Zoom = 0.5f;
		cameraEntity.Add(_cameraComponent);
		_world.AddSystem(new CameraSystem());

		// Debug overlay system
		SpriteFont debugOverlayFont = Content.Load<SpriteFont>("DebugFont");
		_world.AddSystem(new DebugOverlaySystem(_spriteBatch, debugOverlayFont, _world));
	}

	protected override void Update(GameTime gameTime)
	{
		// Handle quit
		if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Escape))
		{
			// Exit only requests shutdown, so the rest of this method still runs and the world
			// updates once more.
			Exit();
		}

		double deltaTime = gameTime.ElapsedGameTime.TotalSeconds;
		_world.Update(deltaTime);
		_logger.LogTrace($"Frame time: {deltaTime}s");

		base.Update(gameTime);
	}

	protected override void Draw(GameTime gameTime)
	{
		GraphicsDevice.Clear(Color.DarkSlateGray);

		double deltaTime = gameTime.ElapsedGameTime.TotalSeconds;
		_world.Draw(deltaTime);

		base.Draw(gameTime);
	}

	private void Window_ClientSizeChanged(object sender, EventArgs e)
	{
		// The handler detaches itself while resizing, so a ClientSizeChanged raised by
		// ApplyChanges does not re-enter it, and reattaches afterwards.
		Window.ClientSizeChanged -= Window_ClientSizeChanged;

		_graphics.PreferredBackBufferWidth = Window.ClientBounds.Width;
		_graphics.PreferredBackBufferHeight = Window.ClientBounds.Height;
		_graphics.ApplyChanges();

		// The viewport is read after ApplyChanges so the camera matches the new back buffer size.
		_cameraComponent.Camera.Viewport = GraphicsDevice.Viewport;

		Window.ClientSizeChanged += Window_ClientSizeChanged;
	}
}
