/*
 * Loads display settings from config.txt in the working directory. read stores the first two lines
 * as text, and the getters turn the first line into a width and height from a fixed table. The
 * static readToVec parses three numeric lines into a vector without touching any instance.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace dortadex
{
    /// <summary>
    /// Reads config.txt in one of two forms: for read, line one is the resolution like 1280x720
    /// and line two is returned by getResolution; readToVec, which the game uses, takes three
    /// numbers instead.
    /// </summary>
    class configReader
    {
        /// <summary>
        /// Both fields stay null until read succeeds; the getters then fall back to defaults.
        /// </summary>
        string resolution, renderingMode;

        public configReader()
        {
        }

        public void read()
        {
            // Only IOException is caught, which includes a missing file; the fields keep their
            // earlier values.
            try
            {
                using (StreamReader reader = new StreamReader("config.txt"))
                {

                    this.resolution = reader.ReadLine();
                    this.renderingMode = reader.ReadLine();

                }
            }
            catch (IOException e)
            {
                Console.WriteLine("Config reading error - IOException source: {0}", e.Source);
            }
        }

        public static Vector3 readToVec()
        {
            Vector3 config = Vector3.Zero;
            // Z starts at -1 so that a failure before the third value is parsed leaves a marker; X
            // and Y keep whatever was parsed before the error.
            config.Z = -1;
            try
            {
                using (StreamReader reader = new StreamReader("config.txt"))
                {

                    string width = reader.ReadLine(); 
                    string height = reader.ReadLine();
                    string fullscreen = reader.ReadLine(); 

                    config.X = (float)Convert.ToDouble(width);
                    config.Y = (float)Convert.ToDouble(height);
                    config.Z = (float)Convert.ToDouble(fullscreen);
                }
            }
            catch (Exception e)
            {
                // The format string has no placeholder, so e.Source is not printed.
                Console.WriteLine("Error reading config file.", e.Source);
            }
            return config;
        }

        /// <summary>
        /// Matches the whole stored string exactly; any other value, null included, gives 1024.
        /// </summary>
        public int getResolution_W()
        {
            if (resolution == "1280x1024")
            {
                return 1280;
            }
            if (resolution == "1600x1200")
            {
                return 1600;
            }
            if (resolution == "1280x720")
            {
                return 1280;
            }
            if (resolution == "1280x800")
            {
                return 1280;
            }
            if (resolution == "1440x900")
            {
                return 1440;
            }
            if (resolution == "1680x1050")
            {
                return 1680;
            }
            if (resolution == "1920x1080")
            {
                return 1920;
            }
            if (resolution == "1920x1200")
            {
                return 1920;
            }
            if (resolution == "2560x1600")
            {
                return 2560;
            }
            return 1024;
        }

        /// <summary>
        /// Same table as the width getter; unmatched values give 768, so the fallback pair is
        /// 1024x768.
        /// </summary>
        public int getResolution_H()
        {
            if (resolution == "1280x1024")
            {
                return 1024;
            }
            if (resolution == "1600x1200")
            {
                return 1200;
            }
            if (resolution == "1280x720")
            {
                return 720;
            }
            if (resolution == "1280x800")
            {
                return 800;
            }
            if (resolution == "1440x900")
            {
                return 900;
            }
            if (resolution == "1680x1050")
            {
                return 1050;
            }
            if (resolution == "1920x1080")
            {
                return 1080;
            }
            if (resolution == "1920x1200")
            {
                return 1200;
            }
            if (resolution == "2560x1600")
            {
                return 1600;
            }
            return 768;
        }

        /// <summary>
        /// Returns the second line of the file, not the first.
        /// </summary>
        public string getResolution()
        {
            return renderingMode;
        }

    }
}
