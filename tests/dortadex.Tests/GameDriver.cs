using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using dortadex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace dortadex.Tests
{
    /// <summary>
    /// Runs the real Game1 frame by frame with fixed 16 ms steps and keys held as the test says.
    /// Needs a display (Xvfb) and ALSOFT_DRIVERS=null where there is no sound card.
    /// </summary>
    public class GameDriver : Game1
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        public const int STATE_MAIN_MENU = 0, STATE_GAME = 1, STATE_LEVEL_COMPLETE = 2, STATE_DEFEATED = 3, STATE_PAUSED = 4;

        private readonly List<Keys> keys = new List<Keys>();
        private TimeSpan total;

        public GameDriver()
        {
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { keys });
            RunOneFrame();
        }

        public void Frame(params Keys[] held)
        {
            keys.Clear();
            keys.AddRange(held);
            total += TimeSpan.FromMilliseconds(16);
            GameTime time = new GameTime(total, TimeSpan.FromMilliseconds(16));
            Update(time);
            Draw(time);
        }

        public void Press(Keys key)
        {
            Frame(key);
            Frame();
        }

        public T Get<T>(string field)
        {
            return Field<T>(this, field);
        }

        /// <summary>
        /// A private or protected field's value, declared by the target's type or a base type.
        /// </summary>
        public static T Field<T>(object target, string field)
        {
            for (Type type = target.GetType(); ; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, Private);
                if (info != null)
                    return (T)info.GetValue(target);
            }
        }

        public void Set(string field, object value)
        {
            typeof(Game1).GetField(field, Private).SetValue(this, value);
        }

        public int State
        {
            get { return Get<int>("currentState"); }
        }

        public bool ShouldExit
        {
            get { return (bool)typeof(Game).GetField("_shouldExit", Private).GetValue(this); }
            set { typeof(Game).GetField("_shouldExit", Private).SetValue(this, value); }
        }

        internal Player Player
        {
            get { return Get<Player>("player"); }
        }

        internal List<WorldEntity> Entities
        {
            get { return Get<List<WorldEntity>>("entities"); }
        }

        /// <summary>
        /// Back to the main menu the way its menu items lead there.
        /// </summary>
        public void ToMainMenu()
        {
            typeof(Game1).GetMethod("ProcessMenuOutput", Private).Invoke(this, new object[] { (int)MenuState.DEFEATED_MENU });
            Frame();
        }

        /// <summary>
        /// Starts the demo from the main menu and lets the fade and the countdown run out.
        /// </summary>
        public void StartLevel()
        {
            ToMainMenu();
            Press(Keys.Enter);
            Assert.Equal(STATE_GAME, State);
            while (Get<int>("countdownTime") > 0)
                Frame();
        }
    }

    /// <summary>
    /// One game for every test in the collection, in a small window so that software rendering
    /// keeps up.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public readonly GameDriver Game;

        public GameFixture()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            File.WriteAllText("config.txt", "320\n240\n0\n");
            Game = new GameDriver();
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
