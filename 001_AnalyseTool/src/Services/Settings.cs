/*
 * Keeps one JSON settings document in memory and on disk, shaped as a header holding a version
 * number plus a data object, and resolves every path relative to data. Initialize must run first:
 * it loads the file or creates it, optionally migrates older data or imports legacy XML, and then
 * raises Loaded. Writes come through SetPath, RemovePath or the Set indexer chain, and each one
 * follows the same steps: parse the path, walk or build the tree, save the whole document, raise
 * Changed. All static state is guarded by a single lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AnalyseTool.Services
{
    /// <summary>
    /// ===== Settings Core =====
    /// 1. JSON 레이아웃: { "header": { "version": N }, "data": { ... } }
    /// 2. 코드는 "data" 노드만 제어 (Path/Index, Set.* 래핑 포함)
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Only Initialize sets these fields; until it runs _root is null, so Data and every member
        /// that reads it throw NullReferenceException.
        /// </summary>
        private static string _filePath;
        private static int _currentVersion;
        private static JObject _root;

        /// <summary>
        /// A C# lock is reentrant on the same thread, so GetTokenInternal can take it again inside
        /// RaiseChanged and ReplayAllChanged without deadlocking.
        /// </summary>
        private static readonly object Lock = new object();

        // 코드는 항상 "data" 노드를 대상으로 제어
        private static JObject Data => (JObject)_root["data"];

        /// <summary>
        /// SetPath, RemovePath and SetCore raise Changed while still holding Lock, while
        /// RaiseChanged and ReplayAllChanged raise it after releasing it.
        /// </summary>
        public static event EventHandler<SettingsChangedEventArgs> Changed;
        public static event EventHandler<SettingsLoadedEventArgs> Loaded;

        /// <summary>
        /// Becomes true at the end of a successful Initialize and is never reset.
        /// </summary>
        public static bool IsLoaded { get; private set; }

        // ==== initialize ====
        public static void Initialize(
            string filePath,
            int currentVersion,
            Func<JObject> defaultDataFactory = null,
            Func<int, JObject, JObject> migrateJson = null,
            string legacyXmlPath = null,
            Func<XDocument, JObject> importFromXml = null)
        {
            // prevVersion stays null when the file is newly created, which lets Loaded tell a new
            // file apart from one read from disk.
            int? prevVersion = null;
            bool created = false;

            lock (Lock)
            {
                _filePath = filePath;
                _currentVersion = currentVersion;

                // Throws for a root path, which names no file. A bare file name has an empty
                // directory part and stays in the current folder.
                var dir = Path.GetDirectoryName(_filePath) ?? throw new InvalidOperationException();
                if (dir.Length > 0)
                    Directory.CreateDirectory(dir);

                if (File.Exists(_filePath))
                {
                    // A malformed file makes Parse throw out of Initialize, so IsLoaded stays
                    // false and Loaded is not raised.
                    _root = JObject.Parse(File.ReadAllText(_filePath));
                    // Runs before the version is read so that a file with no header is treated as
                    // version 1.
                    EnsureHeader(); // 헤더/버전 보정

                    // A version key holding JSON null survives EnsureHeader, reads here as null,
                    // and so falls back to 1 as well.
                    var fileVer = _root["header"]?["version"]?.Value<int?>() ?? 1;
                    prevVersion = fileVer;

                    // A file that is already current or newer, or any file when no migrateJson is
                    // given, is kept as it is and is not re-saved.
                    if (fileVer < _currentVersion && migrateJson != null)
                    {
                        // ✅ "data" 노드에 대해서만 마이그레이션
                        var dataNode = (JObject)(_root["data"] ?? new JObject());
                        // A null result from migrateJson keeps the original node, together with
                        // any changes made to it in place.
                        var migratedData = migrateJson(fileVer, dataNode) ?? dataNode;

                        _root["data"] = migratedData;
                        // The version jumps to the current one in a single call. For example, with
                        // file version 1 and current version 3 there is one call, migrateJson(1,
                        // data), and the header then reads 3, so migrateJson must cover every step
                        // itself.
                        _root["header"]["version"] = _currentVersion;
                        Save_NoLock();
                    }
                }
                else
                {
                    created = true;
                    // 레거시 XML → data 생성 시도
                    JObject importedData = null;
                    // Legacy XML is consulted only when no JSON file exists yet, and only when
                    // both a path and an importer are supplied.
                    if (!string.IsNullOrEmpty(legacyXmlPath) && File.Exists(legacyXmlPath) && importFromXml != null)
                    {
                        // Any load or import exception is swallowed so that creation falls back to
                        // the factory.
                        try
                        {
                            var xdoc = XDocument.Load(legacyXmlPath);
                            importedData = importFromXml(xdoc);
                        }
                        catch { /* 무시하고 팩토리로 */ }
                    }

                    // A null result from the importer also falls back. The order is: XML import,
                    // then defaultDataFactory, then an empty object.
                    if (importedData == null)
                    {
                        importedData = defaultDataFactory != null
                            ? defaultDataFactory()
                            : new JObject();
                    }

                    // ✅ 새 스키마 파일 생성: header + data
                    _root = new JObject
                    {
                        ["header"] = new JObject { ["version"] = _currentVersion },
                        ["data"] = importedData
                    };

                    // Writing the new file at once means the next Initialize takes the File.Exists
                    // branch.
                    Save_NoLock();
                }

                IsLoaded = true;
            }

            // Raised after the lock is released. On a first run the event carries Version =
            // current, PreviousVersion = null and WasCreated = true.
            Loaded?.Invoke(null, new SettingsLoadedEventArgs(_currentVersion, prevVersion, created));
        }

        // ==== Direct Read (data 노드 기준 경로) ====
        public static JToken Get
        {
            get
            {
                // Returns the live data object, not a copy, so edits made through it skip the
                // lock, saving and Changed.
                lock (Lock) return Data;
            }
        }

        // ==== Direct Write helpers ====
        public static JsonSetter Set => new JsonSetter(SetCore, "");

        /// <summary>경로 기반 쓰기 (파일은 data 아래에 씀). 예: "log.max_files[3].enabled" → data.log.max_files[3].enabled</summary>
        public static void SetPath(string path, object value)
        {
            // Converts the value, writes it and creates any missing intermediate containers, then
            // saves and notifies, all under one lock.
            lock (Lock)
            {
                var token = JTokenFrom(value);
                SetByPath(Data, path, token);
                Save_NoLock();
                Changed?.Invoke(null, new SettingsChangedEventArgs(path, token));
            }
        }

        public static void RemovePath(string path)
        {
            lock (Lock)
            {
                // createMissing is false, so an absent intermediate step returns before anything
                // is saved.
                var (parent, seg) = ResolveParent(Data, path, createMissing: false);
                if (parent == null || seg == null) return;

                // Array slots are nulled rather than removed so that later indexes keep their
                // positions: removing "a[1]" from [x,y,z] gives [x,null,z]. An out-of-range index
                // or an absent name changes nothing, yet the file is still saved and Changed still
                // fires.
                if (seg.IsIndex && parent is JArray arr && seg.Index >= 0 && seg.Index < arr.Count)
                    arr[seg.Index] = JValue.CreateNull(); // 레거시 구조 유지: 희소 배열/플레이스홀더
                else if (!seg.IsIndex && parent is JObject obj)
                    obj.Remove(seg.Name);

                Save_NoLock();
                Changed?.Invoke(null, new SettingsChangedEventArgs(path, null));
            }
        }

        /// <summary>
        /// Locking wrapper for callers that do not already hold Lock.
        /// </summary>
        private static void Save()
        {
            lock (Lock) Save_NoLock();
        }

        // === 내부 Save: 이미 락을 잡은 상태에서만 호출 ===
        //     (Initialize, SetCore, SetPath, RemovePath에서 호출)
        private static void Save_NoLock()
        {
            // Writing to a sibling .tmp file and then swapping it in means an interrupted write
            // leaves the old file intact. File.Replace needs an existing target, so the first save
            // uses Move.
            var tmp = _filePath + ".tmp";
            File.WriteAllText(tmp, _root.ToString(Formatting.Indented));

            if (File.Exists(_filePath))
                File.Replace(tmp, _filePath, null);
            else
                File.Move(tmp, _filePath);
        }

        // ==== internals ====
        private static void EnsureHeader()
        {
            // JObject's indexer returns C# null only for an absent key, so these add missing keys
            // and leave existing values alone, including JSON null.
            _root["header"] ??= new JObject();
            _root["header"]["version"] ??= 1;

            _root["data"] ??= new JObject(); // ✅ data 보장
        }

        // SetCore: 경로로 value 저장, data 아래에 저장
        // path는 "log", "log.path" 등 data 상대 경로 사용
        private static void SetCore(string fullPath, object value)
        {
            // Target of every JsonSetter assignment, wired up by Set. It follows the same steps as
            // SetPath, with the path built by the indexer chain.
            lock (Lock)
            {
                var token = JTokenFrom(value);
                SetByPath(Data, fullPath, token);

                // NOTE: Save_NoLock()를 직접 호출하고 있지만,
                //       전체 락을 잡고 있으므로 교착 상태는 발생하지 않음.
                Save_NoLock();

                Changed?.Invoke(null, new SettingsChangedEventArgs(fullPath, token));
            }
        }

        // 공개 API(외부에서 읽기)도 Lock으로 보호
        public static JToken GetToken(string path)
        {
            lock (Lock)
            {
                // Returns null when any step is missing, when the index is out of range, or when a
                // segment's kind does not match its container. For example, "log.files[5]" with
                // three files gives null. A stored JSON null comes back as a JValue, not as null.
                var (parent, seg) = ResolveParent(Data, path, createMissing: false);
                if (parent == null || seg == null) return null;

                if (seg.IsIndex && parent is JArray arr &&
                    seg.Index >= 0 && seg.Index < arr.Count)
                {
                    return arr[seg.Index];
                }
                if (!seg.IsIndex && parent is JObject obj)
                    return obj[seg.Name];

                return null;
            }
        }

        /// <summary>
        /// A JToken passes through as the same instance, and C# null becomes JSON null. Anything
        /// else is serialized, so 5 becomes an integer JValue and an object becomes a JObject.
        /// </summary>
        private static JToken JTokenFrom(object value)
            => value as JToken ?? JToken.FromObject(value ?? JValue.CreateNull());

        /// <summary>
        /// The final segment must match the parent's kind. Writing "a[0]" while a is an object
        /// throws "Array expected." If a is missing, it is created as an array.
        /// </summary>
        private static void SetByPath(JToken root, string path, JToken value)
        {
            var (parent, seg) = ResolveParent(root, path, createMissing: true);
            if (seg == null || parent == null) return;

            if (seg.IsIndex)
            {
                if (!(parent is JArray arr)) throw new InvalidOperationException("Array expected.");
                // Pads with JSON nulls, so writing index 3 into an empty array gives
                // [null,null,null,value].
                EnsureArraySize(arr, seg.Index);
                arr[seg.Index] = value;
            }
            else
            {
                var obj = parent as JObject ?? throw new InvalidOperationException("Object expected.");
                obj[seg.Name] = value;
            }
        }

        private static void EnsureArraySize(JArray arr, int index)
        {
            // Appends until Count exceeds index; a negative index adds nothing.
            while (arr.Count <= index)
                arr.Add(JValue.CreateNull());
        }

        private static (JToken parent, Seg seg) ResolveParent(JToken root, string path, bool createMissing)
        {
            // An empty path, or one made only of dots, has no segments, so callers leave the tree
            // unchanged.
            var segs = ParsePath(path);
            if (segs.Count == 0) return (null, null);

            JToken current = root;

            // Walks every segment except the last, which the caller applies to the returned
            // parent.
            for (int i = 0; i < segs.Count - 1; i++)
            {
                var s = segs[i];

                if (s.IsIndex)
                {
                    var arr = current as JArray;
                    if (arr == null)
                    {
                        if (!createMissing) return (null, null);
                        arr = new JArray();
                        ReplaceCurrent(ref current, arr);
                    }
                    // Reads and removes stop at a missing slot instead of making one.
                    if (!createMissing && (s.Index >= arr.Count || arr[s.Index].Type == JTokenType.Null))
                        return (null, null);
                    EnsureArraySize(arr, s.Index);
                    if (arr[s.Index].Type == JTokenType.Null)
                    {
                        // An empty slot, whether padding or an explicit JSON null, gets the
                        // container the next segment needs: "[0][1]" makes an array and "[0].x"
                        // makes an object.
                        var nextIsIndex = segs[i + 1].IsIndex;
                        arr[s.Index] = nextIsIndex ? new JArray() : new JObject();
                    }
                    current = arr[s.Index];
                }
                else
                {
                    var obj = current as JObject;
                    // When writing, a scalar in the middle of the path is overwritten. With a = 5,
                    // writing "a.b.c" turns a into {"b":{"c":v}}, whereas writing "a.b" throws
                    // because the last parent is not an object.
                    if (obj == null)
                    {
                        if (!createMissing) return (null, null);
                        obj = new JObject();
                        ReplaceCurrent(ref current, obj);
                    }
                    // Only an absent key counts as missing. A key holding JSON null is stepped
                    // into and is handled as a non-container on the next step.
                    if (obj[s.Name] == null)
                    {
                        if (!createMissing) return (null, null);
                        var nextIsIndex = segs[i + 1].IsIndex;
                        obj[s.Name] = nextIsIndex ? new JArray() : new JObject();
                    }
                    current = obj[s.Name];
                }
            }
            return (current, segs[segs.Count - 1]);
        }

        private static void ReplaceCurrent(ref JToken current, JToken replacement)
        {
            // Puts the new container into the old token's place: the property value for an object
            // member, or the element slot for an array item.
            var parent = current.Parent;
            if (parent is JProperty prop)
                prop.Value = replacement;
            else if (parent is JArray arr)
            {
                int idx = arr.IndexOf(current);
                arr[idx] = replacement;
            }
            current = replacement;
        }

        /// <summary>
        /// One path step: either a property name (IsIndex false) or a numeric index (IsIndex true).
        /// </summary>
        private sealed class Seg
        {
            public bool IsIndex;
            public string Name;
            public int Index;
        }

        /// <summary>
        /// "log.max_files[3].enabled" becomes log, max_files, [3], enabled. Dots are skipped, so
        /// "a..b" equals "a.b". A non-numeric index makes int.Parse throw FormatException, and a
        /// missing ']' makes Substring throw.
        /// </summary>
        private static List<Seg> ParsePath(string path)
        {
            var list = new List<Seg>();
            int i = 0;
            while (i < path.Length)
            {
                char ch = path[i];

                if (ch == '.')
                {
                    i++;
                    continue;
                }

                if (ch == '[')
                {
                    i++;
                    int end = path.IndexOf(']', i);
                    string num = path.Substring(i, end - i); // 인덱스 숫자
                    list.Add(new Seg { IsIndex = true, Index = int.Parse(num) });
                    i = end + 1;
                    continue;
                }

                // 일반 토큰
                int start = i;
                while (i < path.Length && path[i] != '.' && path[i] != '[') i++;
                string seg = path.Substring(start, i - start);
                list.Add(new Seg { IsIndex = false, Name = seg });
            }
            return list;
        }

        /// <summary>
        /// Re-reads the current value under the lock, then notifies outside it, so listeners can
        /// refresh without any write. The token is null if the path is missing.
        /// </summary>
        public static void RaiseChanged(string path)
        {
            JToken token;
            lock (Lock)
            {
                token = GetTokenInternal(path);
            }            
            Changed?.Invoke(null, new SettingsChangedEventArgs(path, token));
        }

        /// <summary>
        /// Takes a snapshot of every scalar leaf under the lock, then raises Changed once per leaf
        /// after releasing it. Data {"log":{"files":[true,false]},"x":1} yields "log.files[0]",
        /// "log.files[1]" and "x".
        /// </summary>
        public static void ReplayAllChanged(string prefix = null)
        {
            // 수집할 임시 컨테이너
            var queue = new List<KeyValuePair<string, JToken>>();

            lock (Lock)
            {
                JToken root;
                string basePath;

                if (string.IsNullOrEmpty(prefix))
                {
                    root = Data;
                    basePath = "";
                }
                else
                {
                    root = GetTokenInternal(prefix);
                    // This return also exits the method, so a missing prefix raises nothing.
                    if (root == null) return;           // 해당 prefix 없으면 종료
                    basePath = prefix;
                }

                CollectLeaves(root, basePath, queue);
            }

            // 락을 풀고 이벤트 발행 → 재진입 문제 제거
            var handler = Changed;
            if (handler != null)
            {
                foreach (var item in queue)
                {
                    handler(null, new SettingsChangedEventArgs(item.Key, item.Value));
                }
            }
        }

        /// <summary>
        /// Goes through the public GetToken, which takes Lock again; this is fine because the lock
        /// is reentrant.
        /// </summary>
        private static JToken GetTokenInternal(string path)
            => GetToken(path);

        private static void CollectLeaves(JToken node,
                                         string path,
                                         List<KeyValuePair<string, JToken>> output)
        {
            // null 이면 그대로 반환
            if (node == null)
            {
                output.Add(new KeyValuePair<string, JToken>(path, null));
                return;
            }

            // 오브젝트 → 자식 재귀
            if (node.Type == JTokenType.Object)
            {
                foreach (var prop in ((JObject)node).Properties())
                {
                    string childPath = string.IsNullOrEmpty(path)
                                            ? prop.Name
                                            : path + "." + prop.Name;
                    CollectLeaves(prop.Value, childPath, output);
                }
            }
            // 배열 → 인덱스별 재귀
            else if (node.Type == JTokenType.Array)
            {
                int idx = 0;
                foreach (var item in (JArray)node)
                {
                    // Index paths use brackets with no dot, matching what ParsePath reads back.
                    string childPath = path + "[" + idx + "]";
                    CollectLeaves(item, childPath, output);
                    idx++;
                }
            }
            // 스칼라(JSON value) → leaf 추가
            else
            {
                // Scalars, including JSON null values, are reported as leaves.
                output.Add(new KeyValuePair<string, JToken>(path, node));
            }
        }

        /// <summary>
        /// PreviousVersion is the header version found on disk, defaulting to 1, or null when the
        /// file was created; Version is always the target version.
        /// </summary>
        public sealed class SettingsLoadedEventArgs : EventArgs
        {
            internal SettingsLoadedEventArgs(int version, int? previousVersion, bool wasCreated)
            {
                Version = version;
                PreviousVersion = previousVersion;
                WasCreated = wasCreated;
            }

            public int Version { get; }
            public int? PreviousVersion { get; }
            public bool WasCreated { get; }
        }

        /// <summary>
        /// Each indexer step builds a longer path, so Set["log"]["files"][2] = v writes to
        /// "log.files[2]". Nothing is written until a setter runs. The steps are dynamic, so the last
        /// one takes a value of any type.
        /// </summary>
        public sealed class JsonSetter
        {
            private readonly Action<string, object> _writer;
            private readonly string _path;

            /// <summary>
            /// Settings.Set creates the root with an empty prefix and with SetCore as the writer.
            /// </summary>
            internal JsonSetter(Action<string, object> writer, string pathPrefix)
            {
                _writer = writer;
                _path = pathPrefix ?? "";
            }

            /// <summary>
            /// Getting returns a new setter and touches nothing; only a set writes through _writer.
            /// For example, Set["log"][2] = v writes "log[2]".
            /// </summary>
            public dynamic this[string key]
            {
                get => new JsonSetter(_writer, Combine(_path, key));
                set => _writer(Combine(_path, key), value);
            }

            public dynamic this[int index]
            {
                get => new JsonSetter(_writer, CombineIndex(_path, index));
                set => _writer(CombineIndex(_path, index), value);
            }

            private static string Combine(string p, string key)
                => string.IsNullOrEmpty(p) ? key : p + "." + key;

            /// <summary>
            /// With an empty prefix this gives "[0]", which ParsePath reads as an index directly
            /// under data.
            /// </summary>
            private static string CombineIndex(string p, int idx)
                => string.Format("{0}[{1}]", p, idx);
        }
    }
}
