/*
 * Loads a tab-separated shared parameter text file into in-memory lookups and answers queries by
 * name, GUID, group and MEP division. Load checks the path, clears all state, takes the encoding
 * from the file's byte order mark, then ParseFile walks the lines. Section headers beginning with
 * an asterisk choose which parser handles the GROUP and PARAM rows that follow, and a final pass
 * copies each group's name onto its parameters. The flat list and the name and GUID dictionaries
 * hold the same definition objects. The query methods never check IsLoaded, so before a successful
 * Load they simply find nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Services
{
    /// <summary>
    /// Сервис для работы с файлом общих параметров (.txt) согласно ФОП.
    /// </summary>
    public class SharedParameterService : ISharedParameterService
    {
        private readonly ILogService _logService;
        /// <summary>
        /// Keyed case-insensitively (see the constructor); when two PARAM rows share a name, the
        /// later row wins here while both stay in _allParameters.
        /// </summary>
        private readonly Dictionary<string, SharedParameterDefinition> _paramsByName;
        /// <summary>
        /// The same later-row-wins rule applies to duplicate GUIDs.
        /// </summary>
        private readonly Dictionary<Guid, SharedParameterDefinition> _paramsByGuid;
        /// <summary>
        /// Group id to group; a repeated GROUP id replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<int, SharedParameterGroup> _groups;
        /// <summary>
        /// Every accepted PARAM row in file order, duplicates included; ParameterCount and
        /// GetByGroup read this list rather than the dictionaries.
        /// </summary>
        private readonly List<SharedParameterDefinition> _allParameters;
        private bool _isLoaded;
        /// <summary>
        /// Summary text set only after a successful parse and reset to empty at the start of each
        /// load attempt.
        /// </summary>
        private string _fopInfo = string.Empty;

        /// <summary>
        /// Создает новый экземпляр <see cref="SharedParameterService"/>.
        /// </summary>
        /// <param name="logService">Сервис логирования.</param>
        public SharedParameterService(ILogService logService)
        {
            _logService = logService ?? throw new ArgumentNullException(nameof(logService));
            _paramsByName = new Dictionary<string, SharedParameterDefinition>(StringComparer.OrdinalIgnoreCase);
            _paramsByGuid = new Dictionary<Guid, SharedParameterDefinition>();
            _groups = new Dictionary<int, SharedParameterGroup>();
            _allParameters = new List<SharedParameterDefinition>();
        }

        /// <inheritdoc />
        public bool IsLoaded => _isLoaded;

        /// <inheritdoc />
        public string FopInfo => _fopInfo;

        /// <inheritdoc />
        public int ParameterCount => _allParameters.Count;

        /// <inheritdoc />
        public bool Load(string fopFilePath)
        {
            // Blank or missing paths are rejected before any state is touched, so a previously
            // loaded file stays available after such a call.
            if (string.IsNullOrWhiteSpace(fopFilePath))
            {
                _logService.Error("ФОП file path is null or empty");
                return false;
            }

            if (!File.Exists(fopFilePath))
            {
                _logService.Error($"ФОП file not found: {fopFilePath}");
                return false;
            }

            try
            {
                _logService.Info($"Loading ФОП file: {fopFilePath}");

                // Everything is cleared first so a reload never mixes old and new parameters; from
                // here on, any failure leaves IsLoaded false.
                _paramsByName.Clear();
                _paramsByGuid.Clear();
                _groups.Clear();
                _allParameters.Clear();
                _isLoaded = false;
                _fopInfo = string.Empty;

                // The encoding comes from the byte order mark when there is one, otherwise
                // Encoding.Default as passed to the StreamReader.
                var encoding = DetectEncoding(fopFilePath);
                var lines = File.ReadAllLines(fopFilePath, encoding);
                ParseFile(lines);

                _fopInfo = $"ФОП Р1: {_allParameters.Count} параметров";
                _isLoaded = true;

                _logService.Info($"Successfully loaded ФОП: {_allParameters.Count} parameters, {_groups.Count} groups");
                return true;
            }
            catch (Exception ex)
            {
                // Read and parse exceptions are logged and turned into false, so callers test the
                // return value instead of catching.
                _logService.Error($"Failed to load ФОП file: {fopFilePath}", ex);
                _isLoaded = false;
                return false;
            }
        }

        /// <inheritdoc />
        public SharedParameterDefinition? FindByName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            // Case-insensitive lookup, so names differing only in letter case find the same
            // definition.
            return _paramsByName.TryGetValue(name, out var param) ? param : null;
        }

        /// <inheritdoc />
        public SharedParameterDefinition? FindByGuid(Guid guid)
        {
            return _paramsByGuid.TryGetValue(guid, out var param) ? param : null;
        }

        /// <inheritdoc />
        public IReadOnlyList<SharedParameterDefinition> GetByGroup(string groupName)
        {
            // A blank group name returns an empty array rather than matching parameters whose
            // GroupName was never set.
            if (string.IsNullOrWhiteSpace(groupName))
                return Array.Empty<SharedParameterDefinition>();

            // Linear scan that compares the GroupName filled in by LinkParametersToGroups,
            // ignoring case, and returns a new list on each call.
            return _allParameters
                .Where(p => string.Equals(p.GroupName, groupName, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        /// <inheritdoc />
        public IReadOnlyList<SharedParameterGroup> GetGroups()
        {
            // Sorted by numeric id, not by the order of the GROUP rows in the file.
            return _groups.Values.OrderBy(g => g.Id).ToList();
        }

        /// <inheritdoc />
        public IReadOnlyList<SharedParameterDefinition> GetRequired(MepDivision division)
        {
            // Five common names plus up to two per division; names missing from the file are
            // logged and skipped, so for HVAC seven names yield six definitions when one is
            // absent.
            var requiredNames = GetRequiredParameterNames(division);
            var result = new List<SharedParameterDefinition>();

            foreach (var name in requiredNames)
            {
                var param = FindByName(name);
                if (param != null)
                {
                    result.Add(param);
                }
                else
                {
                    _logService.Warning($"Required parameter '{name}' not found in ФОП for division {division}");
                }
            }

            return result;
        }

        private Encoding DetectEncoding(string filePath)
        {
            // Try to detect encoding by reading BOM
            using (var reader = new StreamReader(filePath, Encoding.Default, true))
            {
                // Peek forces a first read; CurrentEncoding reflects a detected byte order mark
                // only after the reader has read from the stream.
                reader.Peek();
                return reader.CurrentEncoding;
            }
        }

        private void ParseFile(string[] lines)
        {
            // Empty until the first header, so GROUP or PARAM rows appearing before any header are
            // ignored.
            var currentSection = string.Empty;

            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                // Lines starting with '#' after leading whitespace are treated as comments.
                if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#"))
                    continue;

                // Detect section
                if (line.StartsWith("*GROUP"))
                {
                    // Headers are matched at column zero without trimming, and each one sets which
                    // parser handles the rows that follow.
                    currentSection = "GROUP";
                    continue;
                }
                if (line.StartsWith("*PARAM"))
                {
                    currentSection = "PARAM";
                    continue;
                }
                if (line.StartsWith("*META"))
                {
                    // META only switches the section; no rows are parsed in it, so its content is
                    // skipped.
                    currentSection = "META";
                    continue;
                }

                // Parse lines based on section
                if (currentSection == "GROUP" && line.StartsWith("GROUP"))
                {
                    // A row is parsed only when its own prefix matches the current section, so a
                    // PARAM row under a GROUP header is dropped.
                    ParseGroupLine(line);
                }
                else if (currentSection == "PARAM" && line.StartsWith("PARAM"))
                {
                    ParseParamLine(line);
                }
            }

            // Link parameters to groups
            LinkParametersToGroups();
        }

        private void ParseGroupLine(string line)
        {
            // GROUP	Id	Name
            // GROUP	1	Общие параметры
            var parts = line.Split('\t');
            // Rows with fewer than three tab-separated fields, or with a non-numeric id (checked
            // next), are skipped without logging.
            if (parts.Length < 3)
                return;

            if (int.TryParse(parts[1], out var id))
            {
                var group = new SharedParameterGroup
                {
                    Id = id,
                    Name = parts[2]
                };
                _groups[id] = group;
            }
        }

        private void ParseParamLine(string line)
        {
            // PARAM	Guid	Name	DataType	DataCategory	GroupId	Visible	Description	UserModifiable	HideWhenNoValue
            var parts = line.Split('\t');
            // All ten columns are required; a row missing trailing columns is dropped silently.
            if (parts.Length < 10)
                return;

            // Rows with an unparsable GUID or group id are dropped as well.
            if (!Guid.TryParse(parts[1], out var guid))
                return;

            if (!int.TryParse(parts[5], out var groupId))
                return;

            // Flags are true only for the exact text "1", so "0", "true" or a blank field all give
            // false; blank category and description become null.
            var param = new SharedParameterDefinition
            {
                Guid = guid,
                Name = parts[2],
                DataType = parts[3],
                DataCategory = string.IsNullOrWhiteSpace(parts[4]) ? null : parts[4],
                GroupId = groupId,
                Visible = parts[6] == "1",
                Description = string.IsNullOrWhiteSpace(parts[7]) ? null : parts[7],
                UserModifiable = parts[8] == "1",
                HideWhenNoValue = parts[9] == "1"
            };

            // The same object goes into the list and both dictionaries, so the GroupName set later
            // is visible through every lookup.
            _allParameters.Add(param);
            _paramsByName[param.Name] = param;
            _paramsByGuid[param.Guid] = param;
        }

        /// <summary>
        /// Runs after the whole file is read, so GROUP rows may come before or after the PARAM
        /// rows.
        /// </summary>
        private void LinkParametersToGroups()
        {
            foreach (var param in _allParameters)
            {
                // A parameter whose group id matches no GROUP row keeps GroupName unchanged.
                if (_groups.TryGetValue(param.GroupId, out var group))
                {
                    param.GroupName = group.Name;
                }
            }
        }

        /// <summary>
        /// The switch default yields no extra names, so any division outside the four listed gets
        /// only the five common names.
        /// </summary>
        private static string[] GetRequiredParameterNames(MepDivision division)
        {
            // Common parameters for all divisions
            var common = new[]
            {
                "GP_Единица измерения",
                "GP_Наименование",
                "GP_Обозначение",
                "GP_Завод изготовитель",
                "GP_Код оборудования"
            };

            // Division-specific parameters
            var divisionSpecific = division switch
            {
                MepDivision.HVAC => new[]
                {
                    "GP_Количество_Новый",
                    "Р1_Сортировка_Новый"
                },
                MepDivision.Plumbing => new[]
                {
                    "GP_Количество_Новый",
                    "Р1_Сортировка_Новый"
                },
                MepDivision.Electrical => new[]
                {
                    "GP_Количество",
                    "Р1_Сортировка"
                },
                MepDivision.LowCurrent => new[]
                {
                    "Р1_Рабочий набор",
                    "GP_Масса_текст"
                },
                _ => Array.Empty<string>()
            };

            // Common names come first, then the division names, and GetRequired returns its
            // results in this order.
            return common.Concat(divisionSpecific).ToArray();
        }
    }
}
