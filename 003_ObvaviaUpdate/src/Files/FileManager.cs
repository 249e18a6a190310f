using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Obvavia.Update.Enums;
using Obvavia.Update.Util;

namespace Obvavia.Update.Files
{
    /// <summary>
    /// The firmware shipped with the program: the files of the <see cref="FOLDER"/> folder beside it, named
    /// <c>Type_Major[_Minor].a20</c> for the H8 family (Perfusion as <c>PerfDrug</c>, as <see cref="A20File"/> names it)
    /// and <c>Type_Major[_Minor].hex</c> for the others. The version comes from the name.
    /// </summary>
    public class FileManager
    {
        #region Variables

        public const string FOLDER = "Firmware";

        private readonly List<ResourceFile> _Files = new List<ResourceFile>();

        #endregion

        #region Constructors

        public FileManager()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FOLDER);
            if (!Directory.Exists(folder))
                return;

            foreach (string path in Directory.GetFiles(folder))
            {
                ResourceFile file = ResourceFile.FromName(path);
                if (file != null)
                    _Files.Add(file);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Version of the newest firmware shipped for the type, 0 when none ships.
        /// </summary>
        public double LatestVersion(DeviceType type)
        {
            ResourceFile file = Latest(type);
            return file == null ? 0 : file.Version;
        }

        /// <summary>
        /// The newest firmware shipped for the type, loaded: an <see cref="A20File"/> for the H8 family, else a
        /// <see cref="HexFile"/>. Null when none ships.
        /// </summary>
        public IUpdateFile GetLatestFile(DeviceType type)
        {
            ResourceFile file = Latest(type);
            if (file == null)
                return null;
            if (type.ToUpdateFamily().Family == UpdateFamily.H8)
                return file.LoadA20();
            return file.LoadHex();
        }

        #endregion

        #region Private Methods

        private ResourceFile Latest(DeviceType type)
        {
            return _Files.Where(f => f.Type == type).OrderByDescending(f => f.Version).FirstOrDefault();
        }

        #endregion

        /// <summary>
        /// One shipped firmware file, with the type and version its name gives.
        /// </summary>
        private class ResourceFile : IResourceFile
        {
            private readonly string _Path;
            private readonly DeviceType _Type;
            private readonly double _Version;

            private ResourceFile(string path, DeviceType type, double version)
            {
                _Path = path;
                _Type = type;
                _Version = version;
            }

            public DeviceType Type
            {
                get { return _Type; }
            }

            public double Version
            {
                get { return _Version; }
            }

            /// <summary>
            /// The file named <c>Type_Major[_Minor].ext</c>, or null when the name is not a firmware name.
            /// </summary>
            public static ResourceFile FromName(string path)
            {
                string[] split = Path.GetFileName(path).Split('_', '.');
                if (split.Length != 3 && split.Length != 4)
                    return null;

                string name = split[0].Equals("PerfDrug", StringComparison.OrdinalIgnoreCase) ? DeviceType.Perfusion.ToString() : split[0];
                name = Enum.GetNames(typeof(DeviceType)).FirstOrDefault(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (name == null)
                    return null;
                DeviceType type = (DeviceType)Enum.Parse(typeof(DeviceType), name);

                string extension = type.ToUpdateFamily().Family == UpdateFamily.H8 ? "a20" : "hex";
                if (type == DeviceType.Unknown || !split.Last().Equals(extension, StringComparison.OrdinalIgnoreCase))
                    return null;

                CultureInfo us = new CultureInfo("en-US");
                uint major, minor = 0;
                if (!UInt32.TryParse(split[1], NumberStyles.None, us, out major) || (split.Length == 4 && !UInt32.TryParse(split[2], NumberStyles.None, us, out minor)))
                    return null;
                return new ResourceFile(path, type, major + minor * 0.01);
            }

            /// <summary>
            /// Loads the file without the name checks of <see cref="A20File"/>, which knows only Motion, Heater and
            /// PerfDrug: its type and version are still read for those, the force-program types stay Unknown.
            /// </summary>
            public A20File LoadA20()
            {
                A20File file = new A20File();
                file.Load(_Path, null, false);
                return file;
            }

            public HexFile LoadHex()
            {
                return new HexFile(_Path);
            }
        }
    }
}
