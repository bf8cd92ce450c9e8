// Stand-in for Xamarin.Essentials.Preferences: int values kept as "key=value" lines in a file under
// LocalApplicationData, so they last between starts as the phone's shared preferences do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object fileLock = new object();

        /// <summary>
        /// Values go to one file under this user's LocalApplicationData, shared by every program
        /// using this stub, whereas Xamarin.Essentials keeps them in the app's own platform store.
        /// </summary>
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "xamarinessentials.preferences");

        public static int Get(string key, int defaultValue)
        {
            lock (fileLock)
                return Read().TryGetValue(key, out var value) && int.TryParse(value, out var number) ? number : defaultValue;
        }

        public static void Set(string key, int value)
        {
            lock (fileLock)
            {
                var values = Read();
                values[key] = value.ToString();
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllLines(FilePath, values.Select(pair => pair.Key + "=" + pair.Value));
            }
        }

        static Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(FilePath))
                foreach (var line in File.ReadAllLines(FilePath).Where(l => l.Contains("=")))
                    values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
            return values;
        }
    }
}
