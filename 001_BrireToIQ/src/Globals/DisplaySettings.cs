/*
 * Holds the display mode, the band choices for red, green and blue, the thresholds and the
 * brightness values for two false-colour displays, and stores them as JSON. The public channel
 * properties give indices into GlobalSettings.CameraSetting.Wavelength.Value, while the private
 * JSON fields keep wavelengths. Each getter maps the stored wavelength to the nearest index on
 * every read, and each setter maps an index back to its wavelength. Defaults are worked out on
 * first read from the camera's wavelength list and pixel format, so the camera settings must be
 * known before the defaults come out right. Save writes the object to DisplaySettings.json, which
 * GlobalSettings.DisplaySetting reads back.
 */
using BrireTo.IQ.Enums;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;

namespace BrireTo.IQ.Globals
{
    internal class DisplaySettings
    {
        /// <summary>
        /// This is a public property, so it is serialized and restored with the rest of the object.
        /// </summary>
        public EnumDisplayMode DisplayMode { set; get; }

        #region 原色图配置

        /// <summary>
        /// Returns an index, not a wavelength. For example, with the list {460, 535, 610, 700, 790}
        /// and nothing chosen yet, 460 ≤ 465 and 790 ≥ 700, so red defaults to 700 and the getter
        /// returns index 3.
        /// </summary>
        [JsonIgnore]
        public int OriginalRedChannel
        {
            get
            {
                var info = GlobalSettings.CameraSetting.Wavelength.Value;

                // With no wavelength list, this returns 0 and leaves the stored wavelength
                // untouched, so a later read can still pick a default.
                if (info == null)
                {
                    return 0;
                }

                // A value of -1 means nothing has been chosen yet. The default is picked once and
                // stored as a wavelength, so Save keeps it from then on.
                if (originalRedChannel < 0)
                {
                    var min = info.First();
                    var max = info.Last();

                    // The first and last entries are taken as the ends of the range. Only when the
                    // range reaches from 465 to 700 is the entry nearest 700 chosen; otherwise the
                    // middle entry is used.
                    if (min <= 465 && max >= 700)
                    {
                        originalRedChannel = info
                            .Select((v, i) => new { Value = v, Diff = Math.Abs(v - 700) })
                            .OrderBy(i => i.Diff)
                            .First().Value;
                    }
                    else
                    {
                        // This takes the middle entry: a list of 5 gives info[2], and a list of 4
                        // also gives info[2].
                        originalRedChannel = info[info.Length / 2];
                    }
                }

                // This maps the stored wavelength back to the index of the nearest entry. OrderBy
                // is stable, so on a tie the lower index wins. A wavelength saved under a
                // different list still resolves to its nearest band.
                return info.Select((v, i) => new { Index = i, Diff = Math.Abs(v - this.originalRedChannel) })
                    .OrderBy(i => i.Diff)
                    .First().Index;
            }
            // The value is an index and must lie within the wavelength list. If the list is null,
            // the assignment is dropped.
            set
            {
                var info = GlobalSettings.CameraSetting.Wavelength.Value;

                if (info != null)
                {
                    originalRedChannel = info[value];
                }
            }
        }

        /// <summary>
        /// This works like OriginalRedChannel, but the default targets the entry nearest 535 when
        /// the list spans 465 to 700.
        /// </summary>
        [JsonIgnore]
        public int OriginalGreenChannel
        {
            get
            {
                var info = GlobalSettings.CameraSetting.Wavelength.Value;

                if (info == null)
                {
                    return 0;
                }

                if (originalGreenChannel < 0)
                {
                    var min = info.First();
                    var max = info.Last();

                    if (min <= 465 && max >= 700)
                    {
                        originalGreenChannel = info
                            .Select((v, i) => new { Value = v, Diff = Math.Abs(v - 535) })
                            .OrderBy(i => i.Diff)
                            .First().Value;
                    }
                    else
                    {
                        originalGreenChannel = info[info.Length / 2];
                    }
                }

                // The stored green wavelength is turned back into the index of the nearest entry,
                // with ties going to the lower index.
                return info.Select((v, i) => new { Index = i, Diff = Math.Abs(v - this.originalGreenChannel) }).OrderBy(i => i.Diff).First().Index;
            }
            set
            {
                var info = GlobalSettings.CameraSetting.Wavelength.Value;

                if (info != null)
                {
                    originalGreenChannel = info[value];
                }
            }
        }

        /// <summary>
        /// This works like OriginalRedChannel, but the default targets the entry nearest 465 when
        /// the list spans 465 to 700.
        /// </summary>
        [JsonIgnore]
        public int OriginalBlueChannel
        {
            get
            {
                var info = GlobalSettings.CameraSetting.Wavelength.Value;

                if (info == null)
                {
                    return 0;
                }

                if (originalBlueChannel < 0)
                {
                    var min = info.First();
                    var max = info.Last();

                    if (min <= 465 && max >= 700)
                    {
                        originalBlueChannel = info
                            .Select((v, i) => new { Value = v, Diff = Math.Abs(v - 465) })
                            .OrderBy(i => i.Diff)
                            .First().Value;
                    }
                    else
                    {
                        originalBlueChannel = info[info.Length / 2];
                    }
                }

                return info.Select((v, i) => new { Index = i, Diff = Math.Abs(v - this.originalBlueChannel) })
                    .OrderBy(i => i.Diff)
                    .First().Index;

            }
            set
            {
                var info = GlobalSettings.CameraSetting.Wavelength.Value;

                if (info != null)
                {
                    originalBlueChannel = info[value];
                }
            }
        }

        /// <summary>
        /// These hold wavelengths rather than indices, and -1 means not chosen yet. They are what
        /// DisplaySettings.json stores, so a reload keeps the wavelength and not the index.
        /// </summary>
        [JsonProperty]
        private float originalRedChannel { get; set; } = -1;
        [JsonProperty]
        private float originalGreenChannel { get; set; } = -1;
        [JsonProperty]
        private float originalBlueChannel { get; set; } = -1;

        /// <summary>
        /// The default threshold is a fraction of the pixel format's full range: 20% when the
        /// wavelength list spans 465 to 700, otherwise 30%. For Mono12 that gives (int)(4096 × 0.2)
        /// = 819, or (int)(4096 × 0.3) = 1228.
        /// </summary>
        [JsonIgnore]
        public int OriginalRedThreshold
        {
            get
            {
                if (originalRedThreshold < 0)
                {
                    var info = GlobalSettings.CameraSetting.PixelFormat;

                    if (info == null || GlobalSettings.CameraSetting.Wavelength.Value == null)
                    {
                        // Returns 0 without caching, so a later read can still compute the default
                        // once the pixel format and the wavelength list are known.
                        return 0;
                    }

                    // Any pixel format not listed in the switch leaves max at 0. The threshold
                    // then becomes 0, and because 0 is not below zero it is cached and not worked
                    // out again.
                    var max = 0;

                    // Each value is the number of levels for that bit depth; for example, Mono10
                    // gives 2^10 = 1024.
                    switch (info.Value)
                    {
                        case Cameras.EnumPixelFormat.Mono8:
                            max = 256;
                            break;
                        case Cameras.EnumPixelFormat.Mono10:
                            max = 1024;
                            break;
                        case Cameras.EnumPixelFormat.Mono12:
                            max = 4096;
                            break;
                        case Cameras.EnumPixelFormat.Mono14:
                            max = 16384;
                            break;
                        case Cameras.EnumPixelFormat.Mono16:
                            max = 65536;
                            break;
                    }

                    // An empty wavelength list makes First throw an InvalidOperationException
                    // here.
                    var list = GlobalSettings.CameraSetting.Wavelength.Value.ToList();
                    var first = list.First();
                    var last = list.Last();

                    // The cast to int truncates, so Mono10 at 20% gives 204.8, which becomes 204.
                    originalRedThreshold = (int)((first <= 465 && last >= 700) ? max * 0.2 : max * 0.3);
                }

                return originalRedThreshold;
            }
            // The value is stored as given. A negative value brings back the default calculation
            // on the next read.
            set => originalRedThreshold = value;
        }

        /// <summary>
        /// The green default is 30% of the full range whichever way the wavelength test goes; for
        /// Mono8 that is (int)76.8 = 76.
        /// </summary>
        [JsonIgnore]
        public int OriginalGreenThreshold
        {
            get
            {
                if (originalGreenThreshold < 0)
                {
                    var info = GlobalSettings.CameraSetting.PixelFormat;

                    if (info == null || GlobalSettings.CameraSetting.Wavelength.Value == null)
                    {
                        return 0;
                    }

                    var max = 0;

                    switch (info.Value)
                    {
                        case Cameras.EnumPixelFormat.Mono8:
                            max = 256;
                            break;
                        case Cameras.EnumPixelFormat.Mono10:
                            max = 1024;
                            break;
                        case Cameras.EnumPixelFormat.Mono12:
                            max = 4096;
                            break;
                        case Cameras.EnumPixelFormat.Mono14:
                            max = 16384;
                            break;
                        case Cameras.EnumPixelFormat.Mono16:
                            max = 65536;
                            break;
                    }

                    var list = GlobalSettings.CameraSetting.Wavelength.Value.ToList();
                    var first = list.First();
                    var last = list.Last();

                    originalGreenThreshold = (int)((first <= 465 && last >= 700) ? max * 0.3 : max * 0.3);
                }

                return originalGreenThreshold;
            }
            set => originalGreenThreshold = value;
        }

        /// <summary>
        /// The blue default is 10% when the list spans 465 to 700, otherwise 30%. For Mono16 that
        /// gives (int)6553.6 = 6553, or (int)19660.8 = 19660.
        /// </summary>
        [JsonIgnore]
        public int OriginalBlueThreshold
        {
            get
            {
                if (originalBlueThreshold < 0)
                {
                    var info = GlobalSettings.CameraSetting.PixelFormat;

                    if (info == null || GlobalSettings.CameraSetting.Wavelength.Value == null)
                    {
                        return 0;
                    }

                    var max = 0;

                    switch (info.Value)
                    {
                        case Cameras.EnumPixelFormat.Mono8:
                            max = 256;
                            break;
                        case Cameras.EnumPixelFormat.Mono10:
                            max = 1024;
                            break;
                        case Cameras.EnumPixelFormat.Mono12:
                            max = 4096;
                            break;
                        case Cameras.EnumPixelFormat.Mono14:
                            max = 16384;
                            break;
                        case Cameras.EnumPixelFormat.Mono16:
                            max = 65536;
                            break;
                    }

                    var list = GlobalSettings.CameraSetting.Wavelength.Value.ToList();
                    var first = list.First();
                    var last = list.Last();

                    originalBlueThreshold = (int)((first <= 465 && last >= 700) ? max * 0.1 : max * 0.3);
                }
                return originalBlueThreshold;
            }
            set => originalBlueThreshold = value;
        }

        /// <summary>
        /// These hold thresholds in grey levels, and -1 means not worked out yet. They are saved in
        /// the JSON, so a reload skips the default calculation.
        /// </summary>
        [JsonProperty]
        private int originalRedThreshold { get; set; } = -1;
        [JsonProperty]
        private int originalGreenThreshold { get; set; } = -1;
        [JsonProperty]
        private int originalBlueThreshold { get; set; } = -1;
        #endregion

        #region 辐射度成像配置

        /// <summary>
        /// This follows the same rules as OriginalRedChannel but has its own stored wavelength, so
        /// the two displays can use different bands.
        /// </summary>
        [JsonIgnore]
        public int ReflectivityRedChannel
        {
            get
            {
                var info = GlobalSettings.CameraSetting.Wavelength.Value;

                if (info == null)
                {
                    return 0;
                }

                if (reflectivityRedChannel < 0)
                {
                    var min = info.First();
                    var max = info.Last();

                    if (min <= 465 && max >= 700)
                    {
                        reflectivityRedChannel = info
                            .Select((v, i) => new { Value = v, Diff = Math.Abs(v - 700) })
                            .OrderBy(i => i.Diff)
                            .First().Value;
                    }
                    else
                    {
                        reflectivityRedChannel = info[info.Length / 2];
                    }
                }

                // The stored wavelength is turned back into the nearest index each time it is
                // read, so the result follows the current wavelength list.
                return info.Select((v, i) => new { Index = i, Diff = Math.Abs(v - this.reflectivityRedChannel) })
                    .OrderBy(i => i.Diff)
                    .First().Index;
            }
            // The value is an index into the wavelength list, and the wavelength at that index is
            // what gets stored. Without a list, the assignment is lost.
            set
            {
                var info = GlobalSettings.CameraSetting.Wavelength.Value;

                if (info != null)
                {
                    reflectivityRedChannel = info[value];
                }
            }
        }

        [JsonIgnore]
        public int ReflectivityGreenChannel
        {
            get
            {
                var info = GlobalSettings.CameraSetting.Wavelength.Value;

                if (info == null)
                {
                    return 0;
                }

                if (reflectivityGreenChannel < 0)
                {
                    var min = info.First();
                    var max = info.Last();

                    if (min <= 465 && max >= 700)
                    {
                        reflectivityGreenChannel = info
                            .Select((v, i) => new { Value = v, Diff = Math.Abs(v - 535) })
                            .OrderBy(i => i.Diff)
                            .First().Value;
                    }
                    else
                    {
                        reflectivityGreenChannel = info[info.Length / 2];
                    }
                }

                // The green wavelength maps to the index of the nearest entry, with ties going to
                // the lower index.
                return info.Select((v, i) => new { Index = i, Diff = Math.Abs(v - this.reflectivityGreenChannel) }).OrderBy(i => i.Diff).First().Index;
            }
            set
            {
                var info = GlobalSettings.CameraSetting.Wavelength.Value;

                if (info != null)
                {
                    reflectivityGreenChannel = info[value];
                }
            }
        }

        [JsonIgnore]
        public int ReflectivityBlueChannel
        {
            get
            {
                var info = GlobalSettings.CameraSetting.Wavelength.Value;

                if (info == null)
                {
                    return 0;
                }

                if (reflectivityBlueChannel < 0)
                {
                    var min = info.First();
                    var max = info.Last();

                    if (min <= 465 && max >= 700)
                    {
                        reflectivityBlueChannel = info
                            .Select((v, i) => new { Value = v, Diff = Math.Abs(v - 465) })
                            .OrderBy(i => i.Diff)
                            .First().Value;
                    }
                    else
                    {
                        reflectivityBlueChannel = info[info.Length / 2];
                    }
                }

                // The blue wavelength maps to the index of the nearest entry in the same way.
                return info.Select((v, i) => new { Index = i, Diff = Math.Abs(v - this.reflectivityBlueChannel) })
                    .OrderBy(i => i.Diff)
                    .First().Index;
            }
            set
            {
                var info = GlobalSettings.CameraSetting.Wavelength.Value;

                if (info != null)
                {
                    reflectivityBlueChannel = info[value];
                }
            }
        }

        /// <summary>
        /// 辐射度成像亮度
        /// </summary>
        public float ReflectivityBrightness { get; set; } = 0.5f;

        /// <summary>
        /// This starts at 0.5. As a public property it is saved and restored along with the other
        /// values.
        /// </summary>
        public float CIERgbBrightness { get; set; } = 0.5f;

        /// <summary>
        /// These are the stored wavelengths for the reflectivity display, with -1 meaning nothing
        /// chosen yet. They are separate from the original-colour fields.
        /// </summary>
        [JsonProperty]
        private float reflectivityRedChannel { get; set; } = -1;
        [JsonProperty]
        private float reflectivityGreenChannel { get; set; } = -1;
        [JsonProperty]
        private float reflectivityBlueChannel { get; set; } = -1;

        #endregion

        /// <summary>
        /// Returns true once the file is written. Any exception, whether from creating the folder
        /// or writing the file, is logged and turned into false, so callers have to check the
        /// result to learn that a save failed.
        /// </summary>
        public bool Save()
        {
            try
            {
                var cameraSettingFile = Path.Combine(GlobalSettings.ApplyInfo.CameraPath, "DisplaySettings.json");
                // The camera folder is created when it is missing, so the first save on a new
                // setup does not fail on a missing folder.
                if (!Directory.Exists(GlobalSettings.ApplyInfo.CameraPath))
                {
                    Directory.CreateDirectory(GlobalSettings.ApplyInfo.CameraPath);
                }
                // Public properties and the private [JsonProperty] fields are written, but the
                // [JsonIgnore] index and threshold properties are left out. The file therefore
                // keeps wavelengths and raw thresholds, not indices.
                File.WriteAllText(cameraSettingFile, JsonConvert.SerializeObject(this));
                return true;
            }
            catch (Exception ex)
            {
                Log.LogTool.WriteLog("保存相机设置失败", ex);
                return false;
            }
        }
    }
}
