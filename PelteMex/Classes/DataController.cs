/*
 * Stores app data as UTF-8 files in the LocalApplicationData folder and reads it back. The
 * SaveOnDevice overloads write raw text or Newtonsoft.Json output. The readers return a
 * List<Site>, a Computer or the raw string, and give null when the file is missing. Read and write
 * failures are rethrown as a new Exception with a French message, and the original error is not
 * kept. The methods marked Obsolete use the Xamarin.Forms Application.Current.Properties
 * dictionary instead, serializing with Json.Net's JsonNet and saving through SavePropertiesAsync.
 * Every method runs synchronously apart from SavePropertiesAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using PelteMex.Classes;
using PelteMex.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Json.Net;

namespace PelteMex.Classes
{
    public static class DataController
    {
        /// <summary>
        /// Replaces any existing file. A caller whose argument has static type string binds to this
        /// overload, so the text is stored as-is and not as a quoted JSON string. The returned task
        /// is already complete and its result is always true, so callers only learn of failure
        /// through the exception.
        /// </summary>
        public static async Task<bool> SaveOnDevice(string fileName, string text)
        {
            String documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            string localFilename = Path.Combine(documentsPath, fileName);

            try
            {
                File.WriteAllText(localFilename, text, Encoding.UTF8);
            }
            catch
            {
                throw new Exception("Impossible d'écrire dans le fichier.");
            }

            return await Task.FromResult(true);
        }

        /// <summary>
        /// Serialization errors and write errors both surface as the same French-message exception,
        /// so a caller cannot tell them apart.
        /// </summary>
        public static async Task<bool> SaveOnDevice(string fileName, object obj)
        {
            String documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            string localFilename = Path.Combine(documentsPath, fileName);

            try
            {
                string jsonObj = JsonConvert.SerializeObject(obj);
                File.WriteAllText(localFilename, jsonObj, Encoding.UTF8);
            }
            catch
            {
                throw new Exception("Impossible d'écrire dans le fichier.");
            }

            return await Task.FromResult(true);
        }


        /// <summary>
        /// Returns the List&lt;Site&gt; typed as object, which SitesStore casts back. A file
        /// holding the JSON literal null also yields null.
        /// </summary>
        public static object GetSitesFromDevice(string fileName)
        {
            String documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            string localFilename = Path.Combine(documentsPath, fileName);
            if (File.Exists(localFilename))
            {
                try
                {
                    string jsonObj = File.ReadAllText(localFilename, Encoding.UTF8);
                    return JsonConvert.DeserializeObject<List<Site>>(jsonObj);
                }
                catch
                {
                    throw new Exception("Impossible de lire le fichier et/ou déserialiser l'objet.");
                }
            }
            else
                return null;
        }

        /// <summary>
        /// Uses the same read path as GetSitesFromDevice but deserializes a single Computer.
        /// </summary>
        public static object GetSelectedComputerFromDevice(string fileName)
        {
            String documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            string localFilename = Path.Combine(documentsPath, fileName);
            if (File.Exists(localFilename))
            {
                try
                {
                    string jsonObj = File.ReadAllText(localFilename, Encoding.UTF8);
                    return JsonConvert.DeserializeObject<Computer>(jsonObj);
                }
                catch
                {
                    throw new Exception("Impossible de lire le fichier et/ou déserialiser l'objet.");
                }
            }
            else
                return null;
        }

        public static string GetStrFromDevice(string fileName)
        {
            String documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            string localFilename = Path.Combine(documentsPath, fileName);
            if (File.Exists(localFilename))
            {
                try
                {
                    return File.ReadAllText(localFilename, Encoding.UTF8);
                }
                catch
                {
                    throw new Exception("Impossible de lire le fichier et/ou déserialiser l'objet.");
                }
            }
            else
                return null;
        }

        /// <summary>
        /// A missing key, a value that is not a string, or any deserialization error all give null,
        /// because the empty catch swallows the error.
        /// </summary>
        [Obsolete]
        public static object GetObject(string key)
        {
            try
            {
                if (Application.Current.Properties.ContainsKey(key))
                    return JsonNet.Deserialize<object>(Application.Current.Properties[key] as string);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns string.Empty for a missing key, but null when the stored value is not a string,
        /// because the cast uses as.
        /// </summary>
        [Obsolete]
        public static string GetString(string key)
        {
            if (Application.Current.Properties.ContainsKey(key))
                return Application.Current.Properties[key] as string;
            return string.Empty;
        }

        /// <summary>
        /// Overwrites an existing entry or adds a new one. It awaits SavePropertiesAsync so the
        /// dictionary is persisted before the task completes.
        /// </summary>
        [Obsolete]
        public static async Task SetProperty(string key, object obj)
        {
            if (Application.Current.Properties.ContainsKey(key))
            {
                Application.Current.Properties[key] = JsonNet.Serialize(obj);
            }
            else
            {
                Application.Current.Properties.Add(key, JsonNet.Serialize(obj));
            }
            await Application.Current.SavePropertiesAsync();
        }

        [Obsolete]
        public static async Task SetProperty(string key, string value)
        {
            if (Application.Current.Properties.ContainsKey(key))
            {
                Application.Current.Properties[key] = value;
            }
            else
            {
                Application.Current.Properties.Add(key, value);
            }
            await Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Persists only when the key existed, so removing an absent key writes nothing.
        /// </summary>
        [Obsolete]
        public static async Task RemoveProperty(string key)
        {
            if (Application.Current.Properties.ContainsKey(key))
            {
                Application.Current.Properties.Remove(key);
                await Application.Current.SavePropertiesAsync();
            }
        }
    }
}
