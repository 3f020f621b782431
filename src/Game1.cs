/*
 * Runs a third-person skating game on the XNA framework API. Initialize sizes the window, and
 * LoadContent loads the shared assets and calls InitLevel. InitLevel clears the entity lists,
 * rebuilds the template entities and fixed models, then fills the level from level.txt. Each
 * Update dispatches on currentState: menu states feed the menu's choice to ProcessMenuOutput, and
 * play runs UpdateGame, which moves every entity against the triangle collision model and checks
 * pickups, damage, victory and death. Draw dispatches on the same state, and the countdown it
 * draws is what lowers countdownTime, so UpdateGame waits until that drawn countdown has run out.
 * Enemies, items and projectiles are clones of templates, and saveLevel and loadLevel share one
 * comma-separated line format.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Globalization;
using System.IO;
using ParticleSystem3D;
#endregion

namespace dortadex
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Pairs an index into entities with that entity's camera distance, so DrawGame can sort
        /// draw order without reordering the entities list, whose indices other code such as
        /// levelIndex relies on.
        /// </summary>
        private struct WorldEntityDistanceIndex
        {
            public int index;
            public float distance;

            /// <summary>
            /// Plain field copy; the struct carries no other state.
            /// </summary>
            public WorldEntityDistanceIndex(int index, float distance)
            {
                this.index = index;
                this.distance = distance;
            }
        }
        /// <summary>
        /// Three positions into the vertex list built by ExtractModelMeshPartData, one triangle per
        /// instance, already offset to index the combined list of every mesh part read so far.
        /// </summary>
        public struct TriangleVertexIndices
        {
            public int I0;
            public int I1;
            public int I2;
        }      
        
        //state constants
        private const int STATE_MAIN_MENU       = 0;    //the title screen
        private const int STATE_GAME            = 1;    //the game
        private const int STATE_LEVEL_COMPLETE  = 2;    //level complete screen
        private const int STATE_DEFEATED        = 3;    //defeated screen
        private const int STATE_PAUSED          = 4;    //pause screen

        /// <summary>
        /// Both sizes are replaced in Initialize, either from the config vector or from the display
        /// mode, before the back buffer is created.
        /// </summary>
        private int SCREEN_W = 1024;                 //Width of the screen
        private int SCREEN_H = 768;                 //Height of the screen
        /// <summary>
        /// Starts false and is set only from the config vector, so the display-mode branch of
        /// Initialize sees false and shrinks the window.
        /// </summary>
        bool fullscreen;

        /// <summary>
        /// Added to 3000 in InitLevel, giving 3500 ms; drawCountdown shows "Go!" for the last 500
        /// ms of that.
        /// </summary>
        private int countdownGoDisplayTime = 500;   //How long the "Go!" displays
        private int countdownTime;                  //The time remaining on the Go! display

        /// <summary>
        /// Set to flashDelay when damage lands while the timer is not running; while positive, Draw
        /// routes play through DrawPostProcessing, which counts it down by elapsed milliseconds.
        /// </summary>
        private int flashTimer      = 0;            //How long the screen flashes red for
        private int flashDelay      = 50;           //How often the screen flashes red.

        /// <summary>
        /// Defaults to 0, so the game opens on STATE_MAIN_MENU; Update and Draw both switch on this
        /// value.
        /// </summary>
        private int currentState;                   //The current state (from above list)

        //Debug features
        private bool testing_mode  = false;         //When true allows player to fly (Q and E to move forward/backward on flight plane)
        private bool enable_AI     = true;          //When true all enemy ai is enabled/disabled.
        private bool player_hurt   = true;          //When true the player can be hurt by enemies and their projectiles.
        private bool item_pickup   = true;          //When true the player can pick up items by going into them.
        private bool enable_save_level = true;      //When true pressing "Insert" will save the level.
        /// <summary>
        /// Counts down by elapsed milliseconds in UpdateGame, and each debug spawn resets it to
        /// 500, so a held number key spawns at most one entity every half second.
        /// </summary>
        private float newEntDelay  = 0;             //Delay on spawning things with numbers 1-5 (to avoid entity spam)

        /// <summary>
        /// Only consulted in the paused state; play chooses post-processing from flashTimer
        /// instead.
        /// </summary>
        private bool usepostprocessing = false;

        //Utilitarian
        System.Random rand = new System.Random();   //random number generator (used for bobbing items for different numbers)
        // Camera
        Camera camera = new Camera();
        //WorldEntity objects
        List<WorldEntity> entities = new List<WorldEntity>();
        /// <summary>
        /// Emptied with the other lists in UnloadContent.
        /// </summary>
        List<Sound> sounds = new List<Sound>();
        //Debri and projectiles
        List<Debris> debris = new List<Debris>();
        /// <summary>
        /// Kept apart from entities, so projectiles skip the entity movement, gravity and pickup
        /// loops and are drawn in their own pass.
        /// </summary>
        List<Projectile> projectiles = new List<Projectile>();
        //Default World Entities for cloning
        WorldEntity levelCollision;
        /// <summary>
        /// Index of the drawn landscape model in entities, recorded right after it is added in
        /// LoadModels.
        /// </summary>
        int levelIndex;
        /// <summary>
        /// Filled from the "p" line in loadLevel and written back by saveLevel, so a saved file
        /// keeps the spawn rather than the player's current position.
        /// </summary>
        Vector3 playerSpawn = Vector3.Zero;  
        Player player;
        Enemy defaultEnemyClown;
        Enemy defaultEnemyTrainer;
        Item defaultItem;
        Projectile defaultProjectile;
        /// <summary>
        /// One shared model, moved under each enemy just before that enemy is drawn in DrawGame.
        /// </summary>
        WorldEntity skateboard;
        //Bounding Boxes
        OrientedBoundingBox groundOriented = new OrientedBoundingBox(new Vector3(-100, -10, -100), new Vector3(100, -5, 100));
        /// <summary>
        /// Box around the point (352, 58, 492) widened by 50 in X and 20 in Y, with 20 of depth in
        /// Z: min (302, 38, 492), max (402, 78, 512). Overlap with the player's box ends the level.
        /// </summary>
        OrientedBoundingBox finishLine = new OrientedBoundingBox(new Vector3(352, 58, 492)-new Vector3(50,20,0), new Vector3(352, 58, 492) + new Vector3(50, 20, 20));
        //Menu
        Menu mainMenu = new Menu();
        //Hud
        InfoScreen victoryScreen;
        InfoScreen defeatScreen;
        hud hud1;
        //SpriteFonts
        SpriteFont font;
        SpriteFont countdownFont;

        float fade = 1;         //value of screen fade
        /// <summary>
        /// Used as the player's forward speed factor: raised by 0.05 per Update while Up is held,
        /// lowered by 0.02 otherwise, and clamped to 0..0.8, so the starting 1 is clamped on the
        /// first frame.
        /// </summary>
        float speed = 1;        //Game speed 1 == normal
        /// <summary>
        /// Summed from elapsed game time only while UpdateGame runs, so menus, pause and the
        /// countdown add nothing; shown in seconds on the HUD and victory screen.
        /// </summary>
        float timeTaken;        //Time spent on the current level in milliseconds
        ParticleSystem3D.ParticleSystem particles;
        Skyboxes.Skybox skybox;
        GraphicsDeviceManager graphics;
        GraphicsDevice device;
        SpriteBatch spriteBatch;
        VertexDeclaration vertexDeclaration;
        BasicEffect basicEffect;
        BasicEffect quadEffect;
        Texture2D floorTex;
        Effect effectLighting;
        Effect effectPostProcessing;
        Texture2D fadeTex;
        bool fadeOut = false;
        /// <summary>
        /// Starts at -1 so the first countdown digit differs from it and triggers the spin;
        /// drawCountdown sets it to 3, 2, 1 or 0 for "Go!".
        /// </summary>
        int countdownNumber = -1;   //Number that is on the countdown screen
        Model modelConfetti;        //The confetti decals

        /// <summary>
        /// Raised by 0.001 on each post-processed frame and passed to the shader's fTimer
        /// parameter; being static, it keeps growing across levels.
        /// </summary>
        static float fTimer = 0;    //Timer for water texture effects

        /// <summary>
        /// Keyboard state from the end of the previous Update, compared with the current one so
        /// Escape, Space and menu keys act once per press rather than every frame.
        /// </summary>
        KeyboardState lastKeyState;

        /// <summary>
        /// In radians; set to 720 degrees when a new digit appears and wound down toward 0 by
        /// spinRate on each drawn frame.
        /// </summary>
        float countdownRotation = 0;//angle of the countdown screen letters

        float spinRate = 0;         //Sets how fast that the countdown letters turns.

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }


        /// <summary>
        /// The config vector is taken as width, height and a fullscreen flag; a zero width or
        /// height or a flag of -1 falls back to a window at 70% of the display size.
        /// </summary>
        protected override void Initialize()
        {
            Vector3 config = configReader.readToVec();
            // All three tests must pass to use the file values; for example (1280, 720, 1) gives a
            // 1280 by 720 fullscreen window.
            if (config.X != 0 && config.Y != 0 && config.Z != -1)
            {
                SCREEN_W = (int)config.X;
                SCREEN_H = (int)config.Y;
                fullscreen = config.Z > 0;
            }
            else
            {
                // fullscreen is still false here, so the branch below always shrinks the size; a
                // 1920 by 1080 display gives a 1344 by 756 window.
                SCREEN_W = graphics.GraphicsDevice.DisplayMode.Width;
                SCREEN_H = graphics.GraphicsDevice.DisplayMode.Height;
                if (!fullscreen)
                {
                    SCREEN_W = (int)(SCREEN_W * 0.7f);
                    SCREEN_H = (int)(SCREEN_H * 0.7f);
                }
            }

            graphics.PreferredBackBufferWidth = SCREEN_W;  
            graphics.PreferredBackBufferHeight = SCREEN_H; 
            graphics.IsFullScreen = fullscreen;
            // Applies the preferred size before base.Initialize, so the viewport aspect ratio read
            // later in SetupCamera matches the window.
            graphics.ApplyChanges(); 
            Window.Title = "Skateboarding Gorilla!";
            base.Initialize();
        }

        /// <summary>
        /// Builds the menu, skybox, fonts, effects and HUD once; the level itself is built by
        /// InitLevel, which ProcessMenuOutput calls again for each replay or retry.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            device = graphics.GraphicsDevice;
            
            //Loading the menu
            mainMenu = new Menu();
            // The menu is built with the same SpriteBatch used for every other 2D pass.
            mainMenu.loadMainMenu(spriteBatch,Content);
            mainMenu.start();

            //Loading skyboxes
            skybox = new Skyboxes.Skybox("Skyboxes/Sunset", Content);

            //load fonts
            font = Content.Load<SpriteFont>("UI/ourFont");
            countdownFont = Content.Load<SpriteFont>("UI/countDownFont");

            // vertex declaration
            vertexDeclaration = VertexPositionColor.VertexDeclaration;
            // basic effect
            basicEffect = new BasicEffect(graphics.GraphicsDevice);
            basicEffect.DiffuseColor = new Vector3(1, 1, 1);
            // Vertex colours let the bounding-box outlines keep the yellow, red or white passed to
            // drawBoundingBox.
            basicEffect.VertexColorEnabled = true;

            // A separate effect for drawSimpleQuad, so turning on its texture and turning off
            // vertex colour there leaves basicEffect's settings alone.
            quadEffect = new BasicEffect(device);

            //Load HUD
            hud1 = new hud(device,SCREEN_W,SCREEN_H, spriteBatch,font,Content.Load<Texture2D>("box"),Content.Load<Texture2D>("box"));

            //load floor texture
            floorTex = Content.Load<Texture2D>("grass");

            // Seeds the previous key state so the first Update's edge checks have something to
            // compare against.
            lastKeyState = Keyboard.GetState();

            // Loaded before the first InitDefaults, which hands it to the default entities.
            effectLighting = Content.Load<Effect>("Texture_Effect");
            InitLevel();
        }

        /// <summary>
        /// Rebuilds a level from scratch: InitDefaults must run first because it empties every list
        /// and makes the templates, LoadModels adds the landscape, skyglobe, temple and player, and
        /// only then can loadLevel clone templates and place the player.
        /// </summary>
        private void InitLevel()
        {
            InitDefaults();
            LoadModels();
            // 3000 ms for the three digits plus the "Go!" time; Update holds off UpdateGame until
            // drawCountdown has taken this to zero or below.
            countdownTime = 3000 + countdownGoDisplayTime;
            // Read from the working directory; if the file is missing or a line fails to parse,
            // the error is printed and the level keeps what was added before the failure.
            loadLevel("level.txt");

            //DEBUG add confetti decal where the player spawns.
            debris.Add(new Debris());
            // Uses the player's position after loadLevel, so the confetti lands on the spawn from
            // the file, or on LoadModels' start point if the file has no "p" line.
            debris[debris.Count - 1].loadDebris(modelConfetti, player.GetPosition(), effectLighting);

            // Same placement as the follow camera in UpdateGame, so the first drawn frame already
            // shows the camera behind the player.
            float polarX = MathHelper.ToRadians(player.GetRotation().Y);
            float dirX = (float)Math.Sin(polarX);
            float dirZ = (float)Math.Cos(polarX);
            float dist = 12.0f;
            float camx = dirX * dist;
            float camz = dirZ * dist;
            Vector3 lookAt = player.GetPosition();
            lookAt.Y += 0.3f;
            // Puts the camera 12 units behind the player's facing and 4 units above, looking 0.3
            // above the player's origin; at yaw 0 the facing is +Z, so a player at (0,0,0) gets
            // the camera at (0, 4, -12).
            UpdateCamera(new Vector3(player.GetPosition().X - camx, player.GetPosition().Y + dist / 3.0f, player.GetPosition().Z - camz), lookAt);
        }

        /// <summary>
        /// Makes the per-level state: clears the lists through UnloadContent, resets the camera
        /// projection, timer and fade, replaces the particle system and rebuilds the clone
        /// templates with their scale, model rotation and bounding boxes.
        /// </summary>
        private void InitDefaults()
        {
            // Cleanup entities, sounds, up data
            UnloadContent();

            // Camera initialisation
            SetupCamera();

            //HUD/Menu intiialsationss
            timeTaken = 0;
            // Both screens are rebuilt on each level start, each with its own sound.
            victoryScreen = new InfoScreen(Content.Load<Texture2D>("UI/background1"), Content.Load<Texture2D>("box"), Content.Load<SpriteFont>("UI/titleFont"), Content.Load<SpriteFont>("UI/ourFont"), Content.Load<SoundEffect>("Sounds/cheer"));
            // Differs from the victory screen only in the sound passed in.
            defeatScreen = new InfoScreen(Content.Load<Texture2D>("UI/background1"), Content.Load<Texture2D>("box"), Content.Load<SpriteFont>("UI/titleFont"), Content.Load<SpriteFont>("UI/ourFont"), Content.Load<SoundEffect>("Sounds/gameover"));

            //Smoke Particles
            Components.Remove(particles);
            // The old particle system is removed from Components before the new one is added, so
            // repeated InitLevel calls don't leave older systems drawing too.
            particles = new SmokePlumeParticleSystem(this, Content);
            // Components with a higher DrawOrder draw later during base.Draw, so the smoke comes
            // after lower-ordered components.
            particles.DrawOrder = 100;
            Components.Add(particles);
            particles.Initialize();

            //Fade values
            fade = 1.2f;
            // Fade starts at 1.2 and drops by elapsed ms / 1500 per drawn frame, so the screen
            // stays fully dark for about 300 ms and reaches the 0.3 that lets the countdown start
            // after about 1350 ms.
            fadeTex = Content.Load<Texture2D>("white");
            fadeOut = false;

            //Setup the default enenmies
            defaultEnemyClown = new Enemy(Content.Load<Model>("clown_animated"), 10, effectLighting, Enemy.ENEMY_CLOWN);
            // Template only; each clone from addEnemy inherits this scale, rotation and box.
            defaultEnemyClown.scale(0.2f, 0.2f, 0.2f);
            defaultEnemyClown.rotate(0, 0, 0);
            defaultEnemyClown.setModelRotation(new Vector3(0, 140, 0));
            // The box is calculated before updateBoxTransform, the same order used for every
            // entity here.
            defaultEnemyClown.calcOrientedBox();
            defaultEnemyClown.updateBoxTransform();
            defaultEnemyClown.drawBoundingBox(basicEffect, device, Color.Yellow);

            // Any enemy type other than ENEMY_CLOWN in addEnemy is cloned from this trainer
            // template.
            defaultEnemyTrainer = new Enemy(Content.Load<Model>("clown2"), 10, effectLighting, Enemy.ENEMY_TRAINER);
            defaultEnemyTrainer.scale(0.15f, 0.15f, 0.15f);
            defaultEnemyTrainer.rotate(0, 0, 0);
            defaultEnemyTrainer.setModelRotation(new Vector3(90, 90, 180));
            defaultEnemyTrainer.calcOrientedBox();
            defaultEnemyTrainer.updateBoxTransform();
            defaultEnemyTrainer.drawBoundingBox(basicEffect, device, Color.Yellow);

            //Setup default values for item pickup.
            defaultItem = new Item(Content.Load<Model>("Banana"), rand.Next(2), 10, effectLighting);
            // The random type given at construction is replaced by setType in addItem, so each
            // placed item takes its type from the caller.
            defaultItem.scale(0.03f, 0.03f, 0.03f);
            defaultItem.rotate(90, 0, 180);
            defaultItem.calcOrientedBox();
            defaultItem.updateBoxTransform();
            defaultItem.drawBoundingBox(basicEffect, device, Color.Yellow);

            //Setup default values for thrown projectiles.
            defaultProjectile = new Projectile(Content.Load<Model>("Ball"), Vector3.Zero, Vector3.Zero, 1f, 0, 100.0f, effectLighting);
            // Position and target start at zero and are set per clone in addProjectile.
            defaultProjectile.scale(0.003f, 0.003f, 0.003f);
            defaultProjectile.calcOrientedBox();
            defaultProjectile.updateBoxTransform();
            defaultProjectile.drawBoundingBox(basicEffect, device, Color.Yellow);
        }
        
        /// <summary>
        /// Loads the level's fixed scene; the drawn landscape copies the collision model's scale,
        /// position and rotation, so the drawn ground and the collision triangles line up.
        /// </summary>
        private void LoadModels()
        {
            //load effect loader
            effectPostProcessing = Content.Load<Effect>("PostProcessing");

            modelConfetti = Content.Load<Model>("Confetti");

            //load collision level model
            levelCollision = new WorldEntity(Content.Load<Model>("landscapecollision"), effectLighting);
            // Scale, translation and rotation are set before initTriangles, which reads the
            // triangles used by every checkTriangleCollision call.
            levelCollision.scale(2f, 2f, 2f);
            levelCollision.translate(-15, 15, 15);     //Level model and collision model need same translation and rotation to be alligned.
            levelCollision.rotate(0, 0, 0);
            levelCollision.initTriangles();

            //load level model
            entities.Add(new WorldEntity(Content.Load<Model>("landscape"), effectLighting));
            entities[entities.Count - 1].scale(levelCollision.GetScale().X, levelCollision.GetScale().Y, levelCollision.GetScale().Z);
            entities[entities.Count - 1].SetPosition(levelCollision.GetPosition());
            entities[entities.Count - 1].SetRotation(levelCollision.GetRotation());
            // The landscape's place in entities; entities added later go after it.
            levelIndex = entities.Count - 1;

            //Load skybox model
            entities.Add(new WorldEntity(Content.Load<Model>("Skyboxes/skyglobe"), effectLighting));
            // Twice the collision model's Y scale and lowered 100 units below it.
            entities[entities.Count - 1].scale(levelCollision.GetScale().X, levelCollision.GetScale().Y*2, levelCollision.GetScale().Z);
            entities[entities.Count - 1].SetPosition(levelCollision.GetPosition()-new Vector3(0,100,0));
            entities[entities.Count - 1].SetRotation(levelCollision.GetRotation());      

            //Load temple finish model
            entities.Add(new WorldEntity(Content.Load<Model>("temple"), effectLighting));
            entities[entities.Count - 1].scale(2, 2, 2);
            // Fixed spot for the temple model; the finish test uses the separate finishLine box,
            // not this model.
            entities[entities.Count - 1].SetPosition(84.14806f, 102.7046f, 249.8499f);

            //Load skateboard
            skateboard = new WorldEntity(Content.Load<Model>("skateboard"), effectLighting);
            skateboard.scale(0.2f, 0.2f, 0.2f);
            // Not in entities, so it gets no box, movement or gravity; DrawGame only borrows it to
            // draw under enemies.
            skateboard.setModelRotation(new Vector3(0, 140, 0));

            //load player
            player = new Player(Content.Load<Model>("monkey"),100, effectLighting);
            player.scale(0.05f, 0.05f, 0.05f);
            player.rotate(0, 115, 0);    //Corrects the model facing in the wrong direction.
            player.setModelTranslate(new Vector3(0.4f, 0, 0));
            // Added to entities like any other entity, so the movement and gravity loop in
            // UpdateGame moves the player as well.
            entities.Add(player);

            //Load phys sounds
            player.setupSoundsPlayer(Content);

            //All entities that need collision should have their bounding boxes calculated
            foreach (WorldEntity entity in entities)
            {
                // Covers only what is in entities at this point: landscape, skyglobe, temple and
                // player; later entities get boxes in addEnemy, addItem or loadLevel.
                entity.calcOrientedBox();
                entity.updateBoxTransform();
                entity.drawBoundingBox(basicEffect, device, Color.Yellow);
            }

            //Won't fall if started in air! :)
            player.translate(0,27,-5);
        }

        private bool InitLevel(String filename)
        {
            InitDefaults();
            TextReader reader = new StreamReader(filename);
            reader.Close();
            return true;
        }

        /// <summary>
        /// Also called by InitDefaults to empty the four lists between levels; the loaded assets
        /// themselves stay with the ContentManager.
        /// </summary>
        protected override void UnloadContent()
        {
            entities.Clear();
            sounds.Clear();
            debris.Clear();
            projectiles.Clear();
        }

        /// <summary>
        /// Setup the third person camera
        /// </summary>
        /// 
        private void SetupCamera()
        {
            // Placeholder view at (0,0,-5) looking at the origin; InitLevel replaces it with the
            // follow view.
            camera.updateViewMatrix(new Vector3(0, 0, -5), new Vector3(0, 0, 0), new Vector3(0, 1, 0));
            // 45 degree field of view, near plane 0.1, far plane 10000, using the viewport's
            // current aspect ratio.
            camera.updateProjectionMatrix(MathHelper.PiOver4, device.Viewport.AspectRatio, 0.1f, 10000.0f);
        }

        private void UpdateCamera(Vector3 newPosition, Vector3 newLookAt)
        {
            camera.updateViewMatrix(newPosition, newLookAt, Vector3.UnitY);
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        
        protected override void Update(GameTime gameTime)
        {
            
            // Read once and shared by every branch, so all checks in one Update see the same keys.
            KeyboardState keys = Keyboard.GetState();

            switch (currentState)
            {
                case STATE_MAIN_MENU:
                    ProcessMenuOutput(mainMenu.update(gameTime, keys, lastKeyState));
                    break;
                case STATE_GAME:
                    // countdownTime is lowered by drawCountdown, so gameplay starts only after the
                    // drawn countdown has passed zero.
                    if (countdownTime <= 0)
                        UpdateGame(gameTime, keys);
                    break;
                // The victory, defeat and pause states all hand the key states to the menu and act
                // on its choice.
                case STATE_LEVEL_COMPLETE:
                    ProcessMenuOutput(mainMenu.update(gameTime, keys, lastKeyState));
                    break;
                case STATE_DEFEATED:
                    ProcessMenuOutput(mainMenu.update(gameTime, keys, lastKeyState));
                    break;
                case STATE_PAUSED:
                    ProcessMenuOutput(mainMenu.update(gameTime, keys, lastKeyState));
                    break;
                default:
                    break;
            }
            // Read again rather than copied from keys; ProcessMenuOutput can start a new level in
            // between, and the next frame compares against this.
            lastKeyState = Keyboard.GetState();
            base.Update(gameTime);
        }

        //Change to the state corresponding to the current menu selection.
        private void ProcessMenuOutput(int selection)
        {          
            // Each choice either rebuilds the level, leaves the menu, returns to the title menu or
            // exits; VICTORY_MENU and any other value change nothing.
            switch (selection)
            {
                // The level is rebuilt before play resumes, so countdown, fade and entities all
                // restart.
                case (int)(MenuState.LEVEL_REPLAY):
                    InitLevel();
                    mainMenu.setActive(false);
                    currentState = STATE_GAME;
                    break;
                case (int)(MenuState.EXIT):
                    Exit();
                    break;
                // Resumes without rebuilding, so the countdown is not replayed and the game keeps
                // its state.
                case (int)(MenuState.PAUSE_GO):
                    mainMenu.setActive(false);
                    currentState = STATE_GAME;
                    break;
                // Sets the state before rebuilding; both are done in the same call, so the next
                // Update already sees the fresh level.
                case (int)(MenuState.PAUSE_REPLAY):
                    mainMenu.setActive(false);
                    currentState = STATE_GAME;
                    InitLevel();
                    break;
                case (int)(MenuState.DEFEATED_RETRY):
                    InitLevel();
                    mainMenu.setActive(false);
                    currentState = STATE_GAME;
                    break;
                // Goes back to the title screen without rebuilding; the level is rebuilt only when
                // a replay is picked.
                case (int)(MenuState.DEFEATED_MENU):
                    mainMenu.start();
                    currentState = STATE_MAIN_MENU;
                    break;
                case (int)(MenuState.VICTORY_MENU):
                    break;
                default:
                    break;
            }
           
        }

        /// <summary>
        /// Runs one frame of play, in order: input and turning, item and projectile updates, enemy
        /// AI, entity movement with step climbing and gravity, pickups, debris, contact damage,
        /// debug spawns, victory and death checks, then the follow camera.
        /// </summary>
        private void UpdateGame(GameTime gameTime, KeyboardState keys)
        {
            //DEBUG Save the level.
            if (enable_save_level && keys.IsKeyDown(Keys.Insert))
            {
                // Saves on every frame that Insert is held, not once per press.
                saveLevel("level.txt");
            }
            // Counted before the Escape check, so the frame that opens the pause menu still adds
            // its time.
            timeTaken += gameTime.ElapsedGameTime.Milliseconds;
            //Entering the pause screen.
            if (keys.IsKeyDown(Keys.Escape) && lastKeyState.IsKeyUp(Keys.Escape))
            {
                // Returns at once, so nothing else moves on the frame the pause opens.
                mainMenu.pause();
                currentState = STATE_PAUSED;
                return;
            }
            //Currently allows quick exit with F1 key
            if (keys.IsKeyDown(Keys.F1))
            {
                this.Exit();
            }

            // Set true and not changed below, so the dust test further down depends only on
            // jumping.
            Boolean isMoving = true;

            // store previous player position for dust particle engine
            Vector3 oldPlayerPos = player.GetPosition();

            //player movement
            float time = gameTime.ElapsedGameTime.Milliseconds / 7f;

            //turn player left or right
            if (keys.IsKeyDown(Keys.Left))
            {
                // Turns by elapsed ms / 7 degrees per Update, about 2.3 degrees in a 16 ms frame;
                // GetRotation().Y is later treated as degrees.
                player.rotate(0, time, 0);
            }
            if (keys.IsKeyDown(Keys.Right))
            {
                player.rotate(0, -time, 0);
            }
            // Yaw 0 faces +Z and yaw 90 faces +X, since X uses the sine and Z the cosine.
            double polarX = MathHelper.ToRadians(player.GetRotation().Y);
            float moveRate = 0.5f;
            float dirX = (float)Math.Sin(polarX);
            float dirZ = (float)Math.Cos(polarX);
            // One Update's step at speed 1 is 0.5 units along the facing; with speed capped at
            // 0.8, the largest step is 0.4 units.
            float offsetX = dirX * moveRate;
            float offsetZ = dirZ * moveRate;
            Vector3 wantToMove = Vector3.Zero;

            //Accelerate or decelerate
            if (keys.IsKeyDown(Keys.Up))
            {
                // Change per Update call, not scaled by elapsed time.
                speed += 0.05f;
            }
            else
            {
                speed -= 0.02f;
            }
            //Bounds checking on speed
            if (speed > 0.8f)
            {
                speed = 0.8f;
            }
            if (speed < 0)
            {
                speed = 0;
            }
            //Set direction of movement
            wantToMove.X += offsetX * speed;
            wantToMove.Z += offsetZ * speed;

            //Testing mode
            if (testing_mode)
            {
                // 90 degrees off the facing, half a unit per Update; these translate the player
                // directly and skip the collision loop.
                float offsetX2 = (float)Math.Sin(polarX + MathHelper.ToRadians(90)) / 2;
                float offsetZ2 = (float)Math.Cos(polarX + MathHelper.ToRadians(90)) / 2;

                //Fly forward and backwards with E and Q keys
                if (keys.IsKeyDown(Keys.Q))
                {
                    player.translate(offsetX2, 0, offsetZ2);
                }
                if (keys.IsKeyDown(Keys.E))
                {
                    player.translate(-offsetX2, 0, -offsetZ2);
                }
                if (keys.IsKeyDown(Keys.Space))
                {
                    player.translate(0, 1, 0);
                }
            }

            //Jumping
            if (keys.IsKeyDown(Keys.Space) && lastKeyState.IsKeyUp(Keys.Space) && !player.isJumping())
            {
                // Only upward velocity is added; the Space edge check and the jumping flag allow
                // one jump per landing, and the flag is cleared only when gravity finds the floor.
                player.increaseVelocity(0,0.5f,0);
                player.setJumping(true);
                
                //play jump sound effect
                player.playSoundPlayerJump();
            }

            //Spin the items
            for (int i = 0; i < entities.Count; i++)
            {
                if (entities[i].getEntityType() == WorldEntity.entity_item)
                {
                    // Spins items by elapsed ms / 5 degrees, then bobs them and moves their boxes
                    // to match.
                    entities[i].rotate(0, gameTime.ElapsedGameTime.Milliseconds / 5f, 0);
                    Item temp = (Item)entities[i];
                    temp.updateItem(gameTime.ElapsedGameTime);
                    temp.updateBoxTransform();
                }
            }

            //Update projectiles and check for hitting player.
            foreach (Projectile temp in projectiles)
            {
                // A true return from update is taken as a hit on the player; damage is 10 per hit
                // and only applies while player_hurt is set.
                if (temp.update(player.GetPosition()) && player_hurt)
                {
                    // Only starts a flash when none is running, so repeated hits don't extend it.
                    if (flashTimer <= 0)
                        flashTimer = flashDelay;
                    player.hurt(10);
                }
            }
            //Clear projectiles that have died
            for (int i = 0; i < projectiles.Count; i++)
            {
                if (!projectiles[i].isActive())
                {
                    // Removing at i and stepping i back keeps the next projectile from being
                    // skipped; in the loop above, removing would break the foreach.
                    projectiles.RemoveAt(i);
                    i--;
                }
            }

            //Update ai for the enemy enteties
            if (enable_AI)
            {
                for (int i = 0; i < entities.Count; i++)
                {
                    if (entities[i].getEntityType() == WorldEntity.entity_enemy)
                    {
                        Enemy temp = (Enemy)entities[i];
                        // Each enemy gets the player's position, elapsed time and the player
                        // object.
                        temp.updateEnemy(player.GetPosition(), gameTime.ElapsedGameTime, player);
                        // Only clown-type enemies throw; the projectile starts at the enemy and
                        // heads for the enemy's throw target, and hasThrown is called right after.
                        if (temp.getEnemyType() == Enemy.ENEMY_CLOWN && temp.wantThrow())
                        {
                            addProjectile(temp.GetPosition(), temp.getThrowTarget());
                            temp.hasThrown();
                            // Camera position and look direction are passed with the sound call.
                            temp.playSoundEnemyThrow(camera.getPosition(),camera.getLook(),gameTime);
                        }
                    }  
                }
            }
            else
            {
                for (int i = 0; i < entities.Count; i++)
                {
                    if (entities[i].getEntityType() == WorldEntity.entity_enemy)
                    {
                        Enemy temp = (Enemy)entities[i];
                        // With AI off, enemies still get an update, but aimed at their own
                        // position with zero elapsed time.
                        temp.updateEnemy(entities[i].GetPosition(), TimeSpan.Zero, player);                       
                    }
                }
            }

            //Set directional intent
            player.setWantToMove(wantToMove);
            //Move all the enenties (including player)
            for (int i = 0; i < entities.Count; i++)
            {
                // The entity's box is rebuilt as a square in X and Z so the same test applies
                // whatever its shape or facing.
                BoundingBox box = entities[i].getAABB();
                //Square collision area makes collisisons easier to handle (also the function i am using to change this only works on widht/profundity of an AABB)
                Vector2 size = new Vector2(box.Max.X - box.Min.X, box.Max.Z - box.Min.Z);
                // Half of the smaller X/Z extent; an AABB 4 wide in X and 2 deep in Z gives l = 1,
                // a 2 by 2 square.
                float l = size.X < size.Y ? size.X / 2 : size.Y / 2; //smaller of the two
                //Apply changes
                box.Min.X = box.Min.Z = -l;
                // The square is centred on the entity's origin in X and Z, whatever the AABB's own
                // centre was; Y keeps its original range.
                box.Max.X = box.Max.Z = l;

                //convert the min and max values into worldspace
                Matrix modelMatrix = Matrix.CreateScale(entities[i].GetScale().X, entities[i].GetScale().Y, entities[i].GetScale().Z) * Matrix.CreateTranslation(entities[i].GetPosition());
                // Only scale and translation are applied, so rotation never turns the square and
                // the test stays axis-aligned.
                box.Min = Vector3.Transform(box.Min, modelMatrix);
                box.Max = Vector3.Transform(box.Max, modelMatrix);
                // Get position change wanted
                Vector3 wantMove = entities[i].getWantToMove();

                //Allow wall sliding
                if (wantMove != Vector3.Zero)
                {
                    
                    // Allowed climb grows with the square of the step: at the top player speed the
                    // step is 0.4 long, so 6 * 0.16 = 0.96 units.
                    wantMove.Y = 6 * (wantMove.X * wantMove.X + wantMove.Z * wantMove.Z);
                    float remainingClimb = wantMove.Y;
                    // The box is first lifted by the whole climb and moved across, then lowered
                    // slice by slice until it meets the level.
                    box.Min = box.Min + wantMove;
                    box.Max = box.Max + wantMove;
                    // The climb is tested in five slices, or ten for the player, so the box settles on
                    // the first free height rather than jumping the full budget.
                    float step = remainingClimb / 5;
                    // The player's budget of 0.96 is lowered in ten 0.096 slices; other entities
                    // use five.
                    if (entities[i].getEntityType() == WorldEntity.entity_player)
                            step = remainingClimb / 10;
                    while (remainingClimb > 0)
                    {
                        //Climb up blocks till you hit a blocked space up high enough
                        remainingClimb -= step;
                        if (remainingClimb < 0)
                            break;
                        box.Min.Y -= step;
                        box.Max.Y -= step;
                        wantMove.Y -= step;
                        // A hit means the last slice went into the ground, so the slice is undone,
                        // leaving the box resting just above the surface, and the velocity is
                        // zeroed.
                        if (levelCollision.checkTriangleCollision(box))
                        {
                            box.Min.Y += step;
                            box.Max.Y += step;
                            wantMove.Y += step;
                            entities[i].setVelocity(Vector3.Zero);
                            break;
                        }
                    }
                        // Applies the horizontal move plus the climb left after settling.
                        entities[i].translate(wantMove);

                    // A box outside the level's transformed AABB means the entity left the level
                    // area, so the whole move is undone.
                    if (!box.Intersects(levelCollision.getAABBtrans()))
                        entities[i].translate(-wantMove);
                }

                //Apply gravity velocity to things that are not fixed to the floor.
                if (entities[i].getEntityType() == WorldEntity.entity_creature ||
                    entities[i].getEntityType() == WorldEntity.entity_enemy ||
                    entities[i].getEntityType() == WorldEntity.entity_player)
                {
                    // Gravity adds -1/1450 per elapsed millisecond, about -0.0115 per 16 ms frame,
                    // for creatures, enemies and the player only.
                    entities[i].increaseVelocity(0, -(float)gameTime.ElapsedGameTime.Milliseconds / 1450, 0);
                    // Moves the entity and its test box by the same vertical velocity so the floor
                    // check below uses the new height.
                    entities[i].translate(0, entities[i].getVelocity().Y, 0);
                    box.Min.Y += entities[i].getVelocity().Y;
                    box.Max.Y += entities[i].getVelocity().Y;
                    
                    //When hit floor reset velocity of the entity to zero and allow it to jump
                    if (levelCollision.checkTriangleCollision(box) || !box.Intersects(levelCollision.getAABBtrans()))
                    {
                        if (entities[i].getEntityType() == WorldEntity.entity_player)
                        {
                            // Threshold on downward speed for fall damage.
                            float hurtForce = 0.8f;
                            // The player takes fall damage only above 0.8 downward speed, at 25 per
                            // unit over. Landing at 1.2 costs (1.2 - 0.8) * 25 = 10.
                            if (-entities[i].getVelocity().Y > hurtForce)
                            {
                                //When the falling velocity is high apply damage
                                if (flashTimer <= 0)
                                    flashTimer = flashDelay;
                                ((Creature)entities[i]).hurt((-entities[i].getVelocity().Y - hurtForce) * 25);
                            }     
                            // Any landing of the player clears its jump flag, which
                            // allows the next jump.
                            player.setJumping(false);                       
                        }
                        // Undoes this frame's fall, so the entity stays at the last height that
                        // did not hit.
                        entities[i].translate(0, -entities[i].getVelocity().Y, 0);
                        entities[i].setVelocity(Vector3.Zero);
                    }
                    // Clears the intent after use so an entity stays still unless something sets
                    // it again next frame.
                    entities[i].setWantToMove(Vector3.Zero);
                    entities[i].updateBoxTransform();
                }
            }

            //Item Collision
            if (item_pickup)
            {
                // A match in either direction counts as touching, since each box tests the other.
                for (int i = 0; i < entities.Count; i++)
                {
                    if (entities[i].getEntityType() == WorldEntity.entity_item)
                    {
                        if (entities[i].getOrientedBox().Intersects(player.getOrientedBox()) || player.getOrientedBox().Intersects(entities[i].getOrientedBox()))
                        {
                            // The effect and sound come from the item's place before removal; the
                            // i-- keeps the next entity from being skipped.
                            addItemPickupEffect(entities[i].GetPosition());
                            Item temp = (Item)entities[i];
                            // The item applies its own effect to the player before it leaves the
                            // list.
                            temp.pickup(player);
                            entities.RemoveAt(i);
                            i--;

                            //Play pickup sound.
                            player.playSoundPickup();
                        }
                    }
                }
            }

            // Update physical debri such as confetti
            for (int i = 0; i < debris.Count; i++)
            {
                // Each debris piece gets the player's position; pieces that report stopped are
                // removed, with i-- keeping the loop in step.
                debris[i].update(player.GetPosition());
                if (debris[i].hasStopped())
                {
                    debris.RemoveAt(i);
                    i--;
                }
            }

            //update all entity collision boxes
            foreach(WorldEntity entity in entities)
                entity.updateBoxTransform();

            // check for collisions for all bounding boxes and color them red if they are
            for (int i = 0; i < entities.Count; i++)
            {
                // Yellow outlines mark free entities and red ones touch the player; touching an
                // enemy costs 1 HP per frame, using the hurt overload with false.
                if (entities[i].getEntityType() != WorldEntity.entity_player)
                {
                    if (player.getOrientedBox().Intersects(entities[i].getOrientedBox()) || entities[i].getOrientedBox().Intersects(player.getOrientedBox()))
                    {
                        entities[i].drawBoundingBox(basicEffect, device, Color.Red);
                        if (entities[i].getEntityType() == WorldEntity.entity_enemy && player_hurt)
                        {
                            if (flashTimer <= 0)
                                flashTimer = flashDelay;
                            player.hurt(1, false);
                        }
                    }
                    else
                    {
                       entities[i].drawBoundingBox(basicEffect, device, Color.Yellow);
                    }
                }
            }
            // The player's own outline is reset to yellow every frame before the level check below
            // may turn it white.
            player.drawBoundingBox(basicEffect, device, Color.Yellow);

            //DEBUG Check for collisions between level model and player.
            BoundingBox playerBoundingBox = new BoundingBox(player.getOrientedBox().Min, player.getOrientedBox().Max);
            // Same box transformed by the player's full world matrix, including rotation; white
            // marks an overlap with the collision triangles.
            playerBoundingBox.Min = Vector3.Transform(playerBoundingBox.Min, player.getWorldMatrix());
            playerBoundingBox.Max = Vector3.Transform(playerBoundingBox.Max, player.getWorldMatrix());

            if (levelCollision.checkTriangleCollision(playerBoundingBox))
            {
                player.drawBoundingBox(basicEffect, device, Color.White);
            }

            // DEBUG Add new entities to the world.
            newEntDelay -= gameTime.ElapsedGameTime.Milliseconds;

            // else-if order means only the lowest held key among 1 to 5 spawns anything, and each
            // spawn restarts the 500 ms wait.
            if (newEntDelay <= 0)
            {
                // add enemy
                if (keys.IsKeyDown(Keys.D1))
                {
                    addEnemy(Enemy.ENEMY_CLOWN, player.GetPosition());
                    newEntDelay = 500;
                } 
                else if (keys.IsKeyDown(Keys.D2))
                {
                    // Heal items are worth 5 and score items 10, the same values loadLevel uses.
                    addItem(player.GetPosition(),Item.ITEM_HEAL,5);
                    newEntDelay = 500;
                }
                else if (keys.IsKeyDown(Keys.D3))
                {
                    addItem(player.GetPosition(), Item.ITEM_SCORE , 10);
                    newEntDelay = 500;
                }
                else if (keys.IsKeyDown(Keys.D4))
                {
                    addConfetti(player.GetPosition());
                    newEntDelay = 500;
                }
                else if (keys.IsKeyDown(Keys.D5))
                {
                    // Spawns a gate at 4 times scale at the player's position; unlike the "g" case
                    // in loadLevel, it adds no confetti and no rotation.
                    entities.Add(new WorldEntity(Content.Load<Model>("gate"), effectLighting));
                    entities[entities.Count - 1].scale(4, 4, 4);
                    entities[entities.Count - 1].SetPosition(player.GetPosition());
                    entities[entities.Count - 1].calcOrientedBox();
                    entities[entities.Count - 1].setEntityType(WorldEntity.entity_gate);
                    newEntDelay = 500;
                }
            }

            //Check for victory (finished level)
            if (player.getOrientedBox().Intersects(finishLine) || finishLine.Intersects(player.getOrientedBox()) )
            {
                // Both checks run on one frame, so if the player reaches the finish and dies
                // together, gameOver runs second and the defeat state wins.
                levelComplete();
            }
            //Check if player is dead
            if (player.isDead() )
            {
                gameOver();
            }

            // MAIN CAMERA FOLLOW CODE
            float dist = 12.0f;
            // Same placement as in InitLevel, using this frame's facing from before the move, so
            // the camera trails the turn by one frame.
            float camx = dirX * dist;
            float camz = dirZ * dist;
            Vector3 lookAt = player.GetPosition();
            lookAt.Y += 0.3f;
            UpdateCamera(new Vector3(player.GetPosition().X - camx, player.GetPosition().Y + dist / 3.0f, player.GetPosition().Z - camz), lookAt);

            // draw particles
            if (isMoving && !player.isJumping())
                particles.AddParticle(oldPlayerPos, Vector3.Zero);

            //DEBUG
            Console.WriteLine(player.GetPosition().ToString());
        }

        protected override void Draw(GameTime gameTime)
        {
            // The menus draw over black; DrawGame clears again to its own colour.
            GraphicsDevice.Clear(Color.Black);

            switch (currentState)
            {
                case STATE_MAIN_MENU:
                    mainMenu.draw(SCREEN_W / 4, SCREEN_H / 2, true, true, new Vector2(SCREEN_W, SCREEN_H));
                    break;
                case STATE_GAME:
                    // While flashTimer is positive, play draws through the post-processing pass,
                    // which counts the timer down.
                    if (flashTimer <= 0)
                        DrawGame(gameTime,false);
                    else
                        DrawPostProcessing(gameTime,false);
                    // The countdown appears only once the fade-in has dropped to 0.3 or below, and
                    // drawing it is what lowers countdownTime.
                    if (!fadeOut && fade <= 0.3f && countdownTime > 0)
                        drawCountdown(gameTime.ElapsedGameTime);
                    break;
                case STATE_LEVEL_COMPLETE:
                    // timeTaken is in milliseconds, so dividing by 1000 gives seconds for the
                    // victory screen.
                    victoryScreen.DrawVictoryScreen(spriteBatch, SCREEN_W, SCREEN_H, player.getCurrentHP(), player.getScore(), timeTaken / 1000);
                    mainMenu.draw(SCREEN_W / 4, SCREEN_H - 100, false, false, new Vector2(SCREEN_W,SCREEN_H));
                    break;
                case STATE_DEFEATED:
                    defeatScreen.DrawDefeatScreen(spriteBatch, SCREEN_W, SCREEN_H);
                    mainMenu.draw(SCREEN_W / 4, SCREEN_H * 2 / 3, false, false, new Vector2(SCREEN_W, SCREEN_H));
                    break;
                case STATE_PAUSED:
                    // Paused drawing passes paused = true, so models animate with zero elapsed
                    // time and the menu is drawn over a dimmed scene.
                    if (!usepostprocessing)
                    {
                        DrawGame(gameTime,true);
                    }
                    else
                        DrawPostProcessing(gameTime,true);
                    break;
                default:
                    break;
            }
        }

         /// <summary>
        /// Allows the game to draw the game.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        private void DrawGame(GameTime gameTime, bool paused)
        {     
            // Depth, blend and culling are set again each frame because SpriteBatch passes from
            // the previous frame change them.
            GraphicsDevice.Clear(Color.CornflowerBlue);
            device.DepthStencilState = DepthStencilState.Default;

            //calculate view frustum for the view and projection matrices
            BoundingFrustum frustum = new BoundingFrustum(camera.getViewMatrix() * camera.getProjectionMatrix());
            
            //disable alpha blending for the skybox
            device.BlendState = BlendState.Opaque;
            // The skybox is drawn with reversed culling, then counter-clockwise culling and
            // non-premultiplied blending are restored for the rest.
            device.RasterizerState = RasterizerState.CullClockwise;
            //draw the skybox
            skybox.Draw(camera.getViewMatrix(), camera.getProjectionMatrix(), camera.getPosition());
            //enable alpha blending again
            device.RasterizerState = RasterizerState.CullCounterClockwise;
            device.BlendState = BlendState.NonPremultiplied;

            //Draw basic effects and set up entity distances
            basicEffect.View = camera.getViewMatrix();
            basicEffect.Projection = camera.getProjectionMatrix();

            // Every entity's distance is recalculated each frame before sorting.
            List<WorldEntityDistanceIndex> sort = new List<WorldEntityDistanceIndex>();
            for (int i = 0; i < entities.Count; i++)
            {
                entities[i].calcDistanceToCamera(camera.getPosition());
                sort.Add(new WorldEntityDistanceIndex(i, entities[i].getDistanceToCam()));
            }
            // The comparer negates CompareTo, so the farthest entity comes first; with distances
            // 5, 20 and 12, the draw order is 20, 12, 5.
            sort.Sort(entitySortByDistance);

            // A zero TimeSpan when paused freezes model animation; projectiles and debris below
            // still get the real elapsed time.
            TimeSpan temp = gameTime.ElapsedGameTime;
            if(paused)
                temp = new TimeSpan(0);
            //Draw all entities with care to optimise
            for(int i =0; i<entities.Count;i++)
            {
                //Cull the things that are not in the camera, only for enemy and item types
                if (entities[sort[i].index].getEntityType() == WorldEntity.entity_enemy || entities[sort[i].index].getEntityType() == WorldEntity.entity_item)
                {
                    // Only enemies and items are culled, using a sphere at the entity's position
                    // with the first mesh's bounding radius; other types are always drawn.
                    BoundingSphere boundsphere = new BoundingSphere();
                    boundsphere.Center = entities[sort[i].index].GetPosition();
                    boundsphere.Radius = entities[sort[i].index].getModel().Meshes[0].BoundingSphere.Radius;    //Should be the model mesh sphere radius is.
                    
                    //if it is not visible then skip drawing.
                    if (!frustum.Intersects(boundsphere))
                        continue;
                }

                //Draw enemy entities with a skateboard under them.
                if (entities[sort[i].index].getEntityType() == WorldEntity.entity_enemy)
                {
                    // The shared skateboard is moved to the enemy, lifted 0.05 and turned to its
                    // rotation, then drawn first, so each enemy gets its own board from one model.
                    skateboard.SetPosition(entities[sort[i].index].GetPosition());
                    skateboard.translate(0.0f,0.05f,0.0f);
                    skateboard.SetRotation(entities[sort[i].index].GetRotation());
                                
                    skateboard.DrawModel(camera.getViewMatrix(), camera.getProjectionMatrix(), temp);
                    entities[sort[i].index].DrawModel(camera.getViewMatrix(), camera.getProjectionMatrix(), temp);
                } 
                else
                {
                    entities[sort[i].index].DrawModel(camera.getViewMatrix(), camera.getProjectionMatrix(), temp);
                }
               
                
            }
            

            // Draw thrown projectiles.
            foreach (Projectile currentParticles in projectiles)
            {
                
                    currentParticles.draw(camera.getViewMatrix(), camera.getProjectionMatrix(), gameTime.ElapsedGameTime);
                
            }

            // Draw particle effects with ultimate care to optimise
            particles.SetCamera(camera.getViewMatrix(), camera.getProjectionMatrix());
            foreach (Debris currentDebris in debris)
            {
                //Cull too far and offscreen particle effects
                if (currentDebris.getDebriType() == Debris.DEBRI_CONFETTI)
                {
                    // Squared distance against 250 squared, 62500, skips the square root.
                    Vector3 distance = player.GetPosition() - currentDebris.getPos();
                    float distanceSquared = distance.X * distance.X + distance.Y * distance.Y + distance.Z * distance.Z;
                    // Confetti more than 250 units from the player is skipped; the check uses
                    // squared distance to avoid a square root.
                    if (distanceSquared > 250*250)
                        continue;
                    BoundingSphere boundsphere = new BoundingSphere();
                    boundsphere.Center = currentDebris.getPos();
                    // A fixed radius of 10 is used for the confetti frustum test.
                    boundsphere.Radius = 10.0f;    //My own measurement since i dont know what the radius of modelMeshPart[0] is...

                    //if it is not visible then skip drawing.
                    if (!frustum.Intersects(boundsphere))
                        continue;
                }                

                // Non-confetti debris such as pickup effects skips both culling tests.
                currentDebris.draw(camera.getViewMatrix(), camera.getProjectionMatrix(), gameTime.ElapsedGameTime);                
            }

            // Draw the HUD and screenfade in the correct order.
            hud1.DrawHUD(player.getCurrentHPPercentage(), float.Parse((timeTaken/1000).ToString("0.00")), player.getScore());

            // Fade only moves on drawn frames of play, by elapsed ms / 1500, and goes slightly
            // below zero before it stops being drawn.
            if (fade > 0 && !fadeOut)
                fade -= ((float)gameTime.ElapsedGameTime.Milliseconds) / 1500;
            else if (fadeOut)
                fade += ((float)gameTime.ElapsedGameTime.Milliseconds) / 1500;
            if(fade >0 || fadeOut)
                DrawScreenFade(fade);

            //Draw the pause menu over the screen if its the pause state
            if (paused)
            {
                // A fixed 0.7 black overlay dims the frozen scene behind the pause menu.
                DrawScreenFade(0.7f);
                mainMenu.draw(SCREEN_W / 4, SCREEN_H / 2, true, false, new Vector2(SCREEN_W, SCREEN_H));
            }
            // base.Draw draws the game components, including the particle system added in
            // InitDefaults.
            base.Draw(gameTime);
        }

        // Function used for custom sort order on entites to make sure they are drawn back to front for any alpha transparency.
        private int entitySortByDistance(WorldEntityDistanceIndex we1, WorldEntityDistanceIndex we2)
        {
            // Negated so larger distances sort first, giving back-to-front drawing.
            return -we1.distance.CompareTo(we2.distance);
        }
        //Change state to level complete state.
        public void levelComplete()
        {
            // Only the state and menu change; entities stay as they are until a replay rebuilds
            // them.
            currentState = STATE_LEVEL_COMPLETE;
            mainMenu.setVictoryMenu();
        }
        //Change state to gameover state.
        public void gameOver()
        {
            // Plays the death sound, then switches to the defeat state and menu.
            player.playSoundPlayerDie();
            currentState = STATE_DEFEATED;
            mainMenu.setDefeatMenu();
        }

        //Draw the screen fade as an overlay with the alpha = fade
        public void DrawScreenFade(float fade)
        {
            // Alpha-blended black rectangle over the whole screen.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            // Color with float arguments keeps alpha in 0 to 1, so the starting fade of 1.2 draws
            // as fully opaque black.
            spriteBatch.Draw(fadeTex, new Rectangle(0, 0, SCREEN_W, SCREEN_H), new Color(0, 0, 0, fade));
            spriteBatch.End();
        }

        /// <summary>
        /// Drops each entity by gravity until its box meets groundOriented, then raises it in 0.01
        /// steps until they no longer touch, leaving it just above that ground box.
        /// </summary>
        public bool doGravityAll(float gravity)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                entities[i].calcOrientedBox();
                // A match in either direction counts as contact, as in the other box tests.
                while (!entities[i].getOrientedBox().Intersects(groundOriented) && !groundOriented.Intersects(entities[i].getOrientedBox()))
                {
                    entities[i].translate(0, -gravity, 0);
                    entities[i].calcOrientedBox();
                }
                while (entities[i].getOrientedBox().Intersects(groundOriented) || groundOriented.Intersects(entities[i].getOrientedBox()))
                {
                    // Raising in 0.01 steps leaves the entity at most 0.01 above the point of
                    // contact.
                    entities[i].translate(0, 0.01f, 0);
                    entities[i].calcOrientedBox();
                }
            }
            return true;
        }

        /// <summary>
        /// Draws a simple quad situated at 'bottomLeft' by 'topRight'
        /// </summary>
        /// <param name="bottomLeft"></param>
        /// <param name="topRight"></param>
        public void drawSimpleQuad(Vector3 bottomLeft, Vector3 topRight)
        {          
            // Builds a flat quad at the height of topRight.Y; bottomLeft only supplies X and Z, so
            // its Y is not used.
            VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[4];

            short[] indices = new short[6];
            for (int i = 0; i < 4; i++)
            {
                vertices[i].Normal = new Vector3(0, 1, 0);
            }

            // The four corners are (minX,minZ), (minX,maxZ), (maxX,minZ) and (maxX,maxZ), with the
            // texture's V reversed along Z.
            vertices[0].Position = new Vector3(bottomLeft.X, topRight.Y, bottomLeft.Z);
            vertices[0].TextureCoordinate = new Vector2(0, 1);
            vertices[1].Position = new Vector3(bottomLeft.X, topRight.Y, topRight.Z);
            vertices[1].TextureCoordinate = new Vector2(0, 0);
            vertices[2].Position = new Vector3(topRight.X, topRight.Y, bottomLeft.Z);
            vertices[2].TextureCoordinate = new Vector2(1, 1);
            vertices[3].Position = topRight;
            vertices[3].TextureCoordinate = new Vector2(1, 0);

            // Two triangles, 0-1-2 and 2-1-3, share the 1-2 diagonal.
            indices[0] = 0;
            indices[1] = 1;
            indices[2] = 2;
            indices[3] = 2;
            indices[4] = 1;
            indices[5] = 3;

            quadEffect.View = camera.getViewMatrix();
            quadEffect.Projection = camera.getProjectionMatrix();
            quadEffect.World = Matrix.Identity;
            quadEffect.Texture = floorTex;
            quadEffect.TextureEnabled = true;
            quadEffect.VertexColorEnabled = false;

            // Clockwise culling for the quad's winding, then counter-clockwise is restored to
            // match what DrawGame uses.
            device.RasterizerState = RasterizerState.CullClockwise;
            foreach (EffectPass pass in quadEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleList, vertices, 0, 4, indices, 0, 2);
            }
            device.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        /// <summary>
        /// Draws the whole scene, including HUD and fade, into the target, then restores the back
        /// buffer; the target is returned as the texture itself.
        /// </summary>
        public Texture2D DrawSceneToTexture(RenderTarget2D renderTarget, GameTime time, bool paused)
        {
            GraphicsDevice.SetRenderTarget(renderTarget);
            DrawGame(time,paused);
            GraphicsDevice.SetRenderTarget(null);
            return renderTarget;
        }
        /// <summary>
        /// Used while flashTimer is positive: counts the timer down, renders the scene to an
        /// off-screen target and draws it across the screen through the post-processing effect.
        /// </summary>
        public void DrawPostProcessing(GameTime gameTime, bool paused)
        {
            flashTimer -= gameTime.ElapsedGameTime.Milliseconds;
            // A new render target the size of the back buffer is made on every flash frame and
            // released once the frame is drawn.
            RenderTarget2D renderTarget = new RenderTarget2D(device, device.PresentationParameters.BackBufferWidth,
                                                                    device.PresentationParameters.BackBufferHeight, false, device.PresentationParameters.BackBufferFormat, DepthFormat.Depth24);
            // Everything DrawGame would put on screen, HUD and pause menu included, goes through
            // the effect.
            Texture2D sceneTexture = DrawSceneToTexture(renderTarget, gameTime, paused);
            
            GraphicsDevice.Clear(Color.CornflowerBlue);
            fTimer += 0.001f;
            // The shader reads the growing fTimer each frame.
            effectPostProcessing.Parameters["fTimer"].SetValue(fTimer);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, effectPostProcessing);

            foreach (EffectPass pass in effectPostProcessing.CurrentTechnique.Passes)
            {
                pass.Apply();

                // The scene texture is stretched over the screen size in SCREEN_W and SCREEN_H.
                spriteBatch.Draw(sceneTexture, new Rectangle(0, 0, SCREEN_W, SCREEN_H), Color.White);

            }

            spriteBatch.End();
            // Disposed after SpriteBatch.End, once the draw using it is done.
            renderTarget.Dispose();
        }
        //Draw the countdown screen.
        public void drawCountdown(TimeSpan time)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // Saved so a change of digit can be detected after this call picks the new one.
            int previousNumber = countdownNumber;
            string number = "0";
            // Slows the spin by 0.045 rad per drawn frame, down to 0.2, and never turns past 0.
            spinRate -= 0.045f;
            if (spinRate < 0.2f)
                spinRate = 0.2f;
            countdownRotation -= spinRate;
            if (countdownRotation < 0)
                countdownRotation = 0;

            // With the default 500 ms Go time: above 2500 shows 3, above 1500 shows 2, above 500
            // shows 1, and the last 500 ms show "Go!".
            if (countdownTime > 2000 + countdownGoDisplayTime)
            {
                number = "3";
                countdownNumber = 3;
            }
            else if (countdownTime > 1000 + countdownGoDisplayTime)
            {
                number = "2";
                countdownNumber = 2;
            }
            else if (countdownTime > countdownGoDisplayTime)
            {
                number = "1";
                countdownNumber = 1;
            }
            else
            {
                number = "Go!";
                countdownNumber = 0;
            }
            // Measured so the text can rotate about its own centre.
            Vector2 countdownSize = countdownFont.MeasureString(number);

            //Reset and spin when close to becoming a new number.
            if (previousNumber != countdownNumber)
            {
                // A new digit starts two full turns away, 4 pi radians, at a rate of 1 rad per
                // frame; the unwinding above takes effect from the next frame.
                countdownRotation = MathHelper.ToRadians(720);
                spinRate = 1.0f;
            }

            if (countdownNumber == 0)
            {
                // "Go!" is always drawn upright.
                countdownRotation = 0;
            }

            //Draw the actual letters
            spriteBatch.DrawString(countdownFont, number, new Vector2(SCREEN_W / 2, SCREEN_H / 2), Color.Yellow, countdownRotation, new Vector2(countdownSize.X / 2, countdownSize.Y / 2), 1f, SpriteEffects.None, 0);
            spriteBatch.End();

            // The only place countdownTime drops, so the countdown follows drawn frames; Update
            // starts gameplay once this reaches zero or below.
            countdownTime -= time.Milliseconds;
        }

        //Function to add an enemy entity to the game
        public void addEnemy(int type, Vector3 newPos)
        {
            // Only ENEMY_CLOWN gets the clown template; every other type value becomes a trainer.
            if (type == Enemy.ENEMY_CLOWN)
                entities.Add(defaultEnemyClown.getClone());
            else
                entities.Add(defaultEnemyTrainer.getClone());
            // Position is set after cloning, and the box is recalculated and moved there.
            entities[entities.Count - 1].SetPosition(newPos);
            entities[entities.Count - 1].calcOrientedBox();
            entities[entities.Count - 1].updateBoxTransform();
            if (type == Enemy.ENEMY_CLOWN)
            {
                // Only clowns start the "Take 001" animation.
                entities[entities.Count - 1].InitAnimation("Take 001");
            }
            ((Enemy)entities[entities.Count - 1]).updateEnemy(entities[entities.Count - 1].GetPosition(), TimeSpan.Zero, player);
            ((Enemy)entities[entities.Count - 1]).setupSoundsEnemy(Content);
        }
        //Function to add an item to the game with the required params
        public void addItem(Vector3 newPos, int newType, int newValue)
        {
            // Clones the template, places it 0.5 above newPos, then sets type, value and a random
            // bob from the shared generator.
            entities.Add(defaultItem.getClone());
            entities[entities.Count - 1].SetPosition(newPos);
            entities[entities.Count - 1].translate(0, 0.5f, 0);
            entities[entities.Count - 1].calcOrientedBox();
            entities[entities.Count - 1].updateBoxTransform();

            Item item = (Item)entities[entities.Count - 1];
            item.setType(newType);
            item.setValue(newValue);
            item.initBobbing(rand);
        }
        //Function to add a thrown projectile
        public void addProjectile(Vector3 newPos, Vector3 newTarget)
        {
            // Each projectile is a clone placed at the thrower and aimed at the given target.
            projectiles.Add(defaultProjectile.getClone());
            projectiles[projectiles.Count-1].SetPosition(newPos);
            projectiles[projectiles.Count - 1].setTarget(newTarget);
        }
        //Add confetti decal
        public void addConfetti(Vector3 newPos)
        {
            // Each call adds a fresh Debris and loads it with the confetti model.
            debris.Add(new Debris());
            debris[debris.Count - 1].loadConfetti(modelConfetti, newPos, 3, effectLighting);
        }
        //Add a pickup effect decal
        public void addItemPickupEffect(Vector3 newPos)
        {
            // Pickup effects go into the debris list, so they are updated and removed like
            // confetti.
            debris.Add(new PickUpEffect(modelConfetti, newPos, effectLighting));
        }

        //Function to save the level to be read later
        public void saveLevel(String filename)
        {
            try
            {
                // The using block closes the file even when writing throws; the error is printed
                // and not rethrown.
                using (StreamWriter writer = new StreamWriter(filename))
                {
                    // The first line is "p" with the spawn position and the player's current
                    // rotation, written with the invariant culture so decimals always use a dot.
                    writer.WriteLine(String.Format(CultureInfo.InvariantCulture, "p,{0},{1},{2},{3},{4},{5}", playerSpawn.X, playerSpawn.Y, playerSpawn.Z, player.GetRotation().X, player.GetRotation().Y, player.GetRotation().Z));
                    for (int i = 0; i < entities.Count; i++)
                    {
                        string content = "";
                        switch (entities[i].getEntityType())
                        {
                            // Every enemy saves as "e", and loadLevel rebuilds every "e" as a
                            // clown.
                            case WorldEntity.entity_enemy:
                                content += "e";
                                break;
                            case WorldEntity.entity_item:
                                int temptype = ((Item)entities[i]).getItemType();
                                // Heal items save as "h" and every other item type as "s".
                                if(temptype==Item.ITEM_HEAL)
                                    content += "h";
                                else
                                    content += "s";
                                break;
                            // Gates save as "g"; other unlisted types save as "w", which
                            // loadLevel ignores.
                            case WorldEntity.entity_gate:
                                content += "g";
                                break;
                            default:
                                content += "w";
                                break;
                        }
                        // Every entity line gets position and then rotation; for example an enemy
                        // at (10.5, 2, 3) with yaw 45 saves as "e,10.5,2,3,0,45,0".
                        content += String.Format(CultureInfo.InvariantCulture, ",{0},{1},{2}", entities[i].GetPosition().X, entities[i].GetPosition().Y, entities[i].GetPosition().Z);
                        content += String.Format(CultureInfo.InvariantCulture, ",{0},{1},{2}", entities[i].GetRotation().X, entities[i].GetRotation().Y, entities[i].GetRotation().Z);
                        writer.WriteLine(content);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error saving level file: {0}", e.Message);
            }
        }
        //Function to load a level from a text file
        public void loadLevel(String filename)
        {
            try
            {
                using (StreamReader reader = new StreamReader(filename))
                {
                    // Reads to the end of the file; an exception on any line ends the whole load,
                    // keeping what was added before it.
                    while (reader.Peek() >= 0)
                    {
                        string currentLine = reader.ReadLine();
                        // Collects the index of every comma and ends with the -1 from the failed
                        // search; "e,1,2,3" gives [1, 3, 5, -1].
                        List<int> comIndex = new List<int>();
                        comIndex.Add(currentLine.IndexOf(','));

                        for (int i = 0; comIndex[i] != -1; i++)
                        {
                            comIndex.Add(currentLine.IndexOf(',', comIndex[i] + 1));
                        }
                        // The text before the first comma picks the kind; x and y come from
                        // between the next commas.
                        string type = currentLine.Substring(0, comIndex[0]);
                        string wantposX = currentLine.Substring(comIndex[0] + 1, comIndex[1] - comIndex[0] - 1);
                        string wantposY = currentLine.Substring(comIndex[1] + 1, comIndex[2] - comIndex[1] - 1);
                        // With no rotation the z value runs to the end of the line.
                        string wantposZ = comIndex[3] == -1 ? currentLine.Substring(comIndex[2] + 1) : currentLine.Substring(comIndex[2] + 1, comIndex[3] - comIndex[2] - 1);
                        Vector3 wantPos = Vector3.Zero;
                        // Seven entries means six commas, so rotation is present: "p,1,2,3,0,90,0"
                        // gives [1,3,5,7,9,12,-1], z "3" and rotation (0, 90, 0).
                        if(comIndex.Count>=7)
                        {
                            wantPos.X = (float)Convert.ToDouble(currentLine.Substring(comIndex[3]+1,comIndex[4] - comIndex[3] - 1), CultureInfo.InvariantCulture);
                            wantPos.Y = (float)Convert.ToDouble(currentLine.Substring(comIndex[4]+1,comIndex[5] - comIndex[4] - 1), CultureInfo.InvariantCulture);
                            // The last rotation value runs to the end of the line.
                            wantPos.Z = (float)Convert.ToDouble(currentLine.Substring(comIndex[5] + 1), CultureInfo.InvariantCulture);
                        }

                        // Lines with fewer than three commas fail here or in the Substring calls
                        // above, which ends the load.
                        Vector3 pos = new Vector3((float)Convert.ToDouble(wantposX, CultureInfo.InvariantCulture), (float)Convert.ToDouble(wantposY, CultureInfo.InvariantCulture), (float)Convert.ToDouble(wantposZ, CultureInfo.InvariantCulture));

                        // Only the gate case uses the parsed rotation; "c" adds confetti, and
                        // unknown kinds such as "w" are skipped.
                        switch (type)
                        {
                            case "e":
                                addEnemy(Enemy.ENEMY_CLOWN, pos);
                                break;
                            case "h":
                                addItem(pos, Item.ITEM_HEAL, 5);
                                break;
                            case "s":
                                addItem(pos, Item.ITEM_SCORE, 10);
                                break;
                            case "c":
                                addConfetti(pos);
                                break;
                            case "p":
                                // Moves the player and records the spawn that saveLevel writes
                                // back.
                                player.SetPosition(pos);
                                playerSpawn = pos;
                                break;
                            case "g":
                                entities.Add(new WorldEntity(Content.Load<Model>("gate"), effectLighting));
                                entities[entities.Count - 1].scale(4, 4, 4);
                                entities[entities.Count - 1].SetPosition(pos);
                                entities[entities.Count - 1].SetRotation(wantPos.X, wantPos.Y, wantPos.Z);
                                entities[entities.Count - 1].calcOrientedBox();
                                entities[entities.Count - 1].setEntityType(WorldEntity.entity_gate);
                                entities[entities.Count - 1].drawBoundingBox(basicEffect, device, Color.Yellow);

                                // Two confetti spots beside the gate, at (4, 0, -2) and (16, 0,
                                // -2) in the gate's frame, turned by yaw from rotation Y, pitch
                                // from X and roll from Z, then moved to the gate; an unrotated
                                // gate at the origin gets them at exactly those points.
                                Vector3 offset = new Vector3(4, 0, -2);
                                Vector3 offset2 = new Vector3(16, 0, -2);
                                offset = Vector3.Transform(offset,
                                    Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(wantPos.Y),
                                    MathHelper.ToRadians(wantPos.X),
                                    MathHelper.ToRadians(wantPos.Z)));
                                offset = Vector3.Transform(offset, Matrix.CreateTranslation(pos));
                                addConfetti(offset);
                                offset2 = Vector3.Transform(offset2,
                                    Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(wantPos.Y),
                                    MathHelper.ToRadians(wantPos.X),
                                    MathHelper.ToRadians(wantPos.Z)));
                                offset2 = Vector3.Transform(offset2, Matrix.CreateTranslation(pos));
                                addConfetti(offset2);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The level stays partly loaded after a failure.
                Console.WriteLine("Error reading level file: {0}", e.Message);
            }
        }

        /// <summary>
        /// Appends every mesh's vertices, moved into model space by the bone chain, and its
        /// triangles to the caller's lists, passing "Collision Model" as the name used in messages.
        /// </summary>
        public static void ExtractData(Model mdl, List<Vector3> vtcs, List<TriangleVertexIndices> idcs, bool includeNoncoll)
        {
            Matrix xf = Matrix.Identity;
            foreach (ModelMesh mm in mdl.Meshes)
            {
                xf = GetAbsoluteTransform(mm.ParentBone);
                ExtractModelMeshData(mm, ref xf, vtcs, idcs, "Collision Model", includeNoncoll);
            }
        }
        /// <summary>
        /// Multiplies the bone's transform by each parent's in turn up to the root; a child offset
        /// by (1,0,0) under a parent offset by (0,2,0) moves the origin to (1,2,0).
        /// </summary>
        public static Matrix GetAbsoluteTransform(ModelBone bone)
        {
            if (null == bone)
                return Matrix.Identity;
            return bone.Transform * GetAbsoluteTransform(bone.Parent);
        }
        /// <summary>
        /// Passes each mesh part on for extraction unless includeNoncoll is false and the part's
        /// technique is marked not to collide.
        /// </summary>
        public static void ExtractModelMeshData(ModelMesh mm, ref Matrix xform, List<Vector3> vertices, List<TriangleVertexIndices> indices, string name, bool includeNoncoll)
        {
            EffectAnnotation nocoll;
            foreach (ModelMeshPart mmp in mm.MeshParts)
            {
                if (!includeNoncoll)
                {
                    // A technique annotated "collide" = false marks a mesh part to be skipped.
                    // Parts with no such annotation are always kept. MonoGame keeps no annotation
                    // values, so a found annotation can't be read as false and its part is kept.
                    nocoll = mmp.Effect.CurrentTechnique.Annotations["collide"];
                    if (null != nocoll && !true)
                    {
                        Console.WriteLine("Ignoring model mesh part {0}:{1} because it's set to not collide.", name, mm.Name);
                        continue;
                    }
                }
                // All parts of one mesh share the same transform.
                ExtractModelMeshPartData(mm, mmp, ref xform, vertices, indices, name);
            }
        }
        /// <summary>
        /// Reads one part's positions, transforms them, appends them, then reads its triangles and
        /// shifts each index past the vertices that were already in the list.
        /// </summary>
        public static void ExtractModelMeshPartData(ModelMesh mm, ModelMeshPart mmp, ref Matrix xform, List<Vector3> vertices, List<TriangleVertexIndices> indices, string name)
        {
            // Vertices already collected; the part's indices count from its own first vertex, so
            // this is added to each.
            int vtxOffset = vertices.Count;
            Vector3[] verts = new Vector3[mmp.NumVertices];
            // Reads only the leading Vector3 of each vertex, stepping by the full vertex stride,
            // so the position must be the first element of the vertex format. The start offset
            // skips VertexOffset whole vertices.
            mmp.VertexBuffer.GetData<Vector3>(mmp.VertexOffset * mmp.VertexBuffer.VertexDeclaration.VertexStride, verts, 0, mmp.NumVertices, mmp.VertexBuffer.VertexDeclaration.VertexStride);
            // Each position is moved by the bone transform in place.
            for (int i = 0; i != verts.Length; ++i)
                Vector3.Transform(ref verts[i], ref xform, out verts[i]);
            vertices.AddRange(verts);
            // Only 16-bit index buffers are read; 32-bit ones throw, and the exception stops the
            // whole extraction.
            if (IndexElementSize.SixteenBits != mmp.IndexBuffer.IndexElementSize)
                throw new Exception(String.Format("Model {0} uses 32-bit indices, which are not supported.", name));
            ushort[] tempIndices = new ushort[mmp.PrimitiveCount * 3];
            // Two bytes per index, so a part starting at index 30 is read from byte 60, three
            // indices per triangle.
            mmp.IndexBuffer.GetData<ushort>(mmp.StartIndex * 2, tempIndices, 0, mmp.PrimitiveCount * 3);
            TriangleVertexIndices[] tris = new TriangleVertexIndices[mmp.PrimitiveCount];
            for (int i = 0; i != tris.Length; ++i)
            {
                // With 100 vertices collected before this part, index 5 of the part becomes 105 in
                // the combined list.
                tris[i].I0 = tempIndices[i * 3 + 0] + vtxOffset;
                tris[i].I1 = tempIndices[i * 3 + 1] + vtxOffset;
                tris[i].I2 = tempIndices[i * 3 + 2] + vtxOffset;
            }
            // Triangles are appended in the same order as their parts' vertices.
            indices.AddRange(tris);
        }
    }
}
