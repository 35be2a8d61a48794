using System;
using System.IO;
using UnityEngine;

namespace Assets.CyviNex {
    public class BeldaBex {
        private static string _path;

        /// <summary>
        /// Gets path to database folder. If in editor, it will be the directory of the 
        /// project, not the "assets" folder of the project.
        /// </summary>
        /// <returns>Path to database.</returns>
        public static string GetPath() {
            // Return cached path
            if (!string.IsNullOrEmpty(_path)) {
                return _path;
            }

            if (Application.isEditor) {
                // Depends on the working directory at the first call; the cached value ignores
                // later changes.
                _path = Environment.CurrentDirectory + Path.DirectorySeparatorChar + "database";
                return _path;
            }

            // Devices use the persistent folder itself, with no "database" subfolder.
            _path = Application.persistentDataPath;
            return _path;
        }
    }
}
