/*
 * Applies debug options from command-line arguments in one left-to-right pass, so a later argument
 * overrides an earlier one for the same key. Switch names must match exactly, ignoring case;
 * arguments matching no switch, such as -debugtool, are skipped. Profiles, -set and -toggle act on
 * DebugOptions directly, while -load and -save go through DebugToolStorage at the moment they are
 * reached.
 */
using System;
using System.Linq;

namespace AnalyseTool.DebugTooling
{
    internal static class DebugOptionsArgs
    {
        public static void Apply(string[] args)
        {
            if (args == null || args.Length == 0)
                return;

            for (int i = 0; i < args.Length; i++)
            {
                var a = args[i];
                if (string.IsNullOrWhiteSpace(a))
                    continue;

                if (IsArg(a, "-profile"))
                {
                    // The next argument is consumed as the profile name even if it begins with a
                    // dash; an unknown name does nothing.
                    var name = ReadNextValue(args, ref i);
                    if (!string.IsNullOrWhiteSpace(name))
                        DebugProfiles.Apply(name);
                    continue;
                }

                if (IsArg(a, "-set"))
                {
                    // формат:
                    //   -set Key=Value
                    // или
                    //   -set Key Value
                    var v = ReadNextValue(args, ref i);
                    if (!string.IsNullOrWhiteSpace(v))
                    {
                        // -set Log.File=false stores Log.File as false from one argument; -set
                        // Log.File false takes two, and a missing second value stores an empty
                        // string.
                        var idx = v.IndexOf('=');
                        if (idx > 0)
                        {
                            var k = v.Substring(0, idx).Trim();
                            var val = v.Substring(idx + 1);
                            if (!string.IsNullOrWhiteSpace(k))
                                DebugOptions.Set(k, val);
                        }
                        else
                        {
                            var k = v.Trim();
                            var val = ReadNextValue(args, ref i) ?? "";
                            if (!string.IsNullOrWhiteSpace(k))
                                DebugOptions.Set(k, val);
                        }
                    }
                    continue;
                }

                if (IsArg(a, "-toggle"))
                {
                    var k = ReadNextValue(args, ref i);
                    if (!string.IsNullOrWhiteSpace(k))
                        DebugOptions.Toggle(k, defaultIfMissing: false);
                    continue;
                }

                if (IsArg(a, "-load"))
                {
                    // формат:
                    //   -load
                    //   -load сохранение
                    //   -load имя.json   (можно и так)
                    var name = PeekOptionalName(args, i);
                    if (name != null) i++; // забрать значение имени

                    // Results are not checked; a missing file leaves options unchanged, while a
                    // successful load replaces everything set by earlier arguments.
                    DebugToolStorage.TryLoad(name, out _, out _);
                    continue;
                }

                if (IsArg(a, "-save"))
                {
                    // формат:
                    //   -save
                    //   -save сохранение
                    var name = PeekOptionalName(args, i);
                    if (name != null) i++;

                    // The file holds the options as set by the arguments before -save, so its
                    // position on the line matters.
                    DebugToolStorage.TrySave(name, out _);
                    continue;
                }

                // вариант “-Key=Value” (системный стиль)
                if (a.StartsWith("-", StringComparison.Ordinal) && a.Contains("="))
                {
                    var kv = a.Substring(1);
                    var idx = kv.IndexOf('=');
                    if (idx > 0)
                    {
                        var k = kv.Substring(0, idx).Trim();
                        var val = kv.Substring(idx + 1);
                        if (!string.IsNullOrWhiteSpace(k))
                            DebugOptions.Set(k, val);
                    }
                    continue;
                }
            }
        }

        private static bool IsArg(string a, string token)
            => string.Equals(a, token, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Moving i onto the consumed value keeps the for loop from reading it again as a switch;
        /// at the end of the array i stays put and null is returned.
        /// </summary>
        private static string ReadNextValue(string[] args, ref int i)
        {
            if (args == null) return null;
            if (i + 1 >= args.Length) return null;
            i++;
            return args[i];
        }

        // Возвращает следующий аргумент, если он “похож” на имя (не начинается с '-')
        private static string PeekOptionalName(string[] args, int i)
        {
            if (args == null) return null;
            if (i + 1 >= args.Length) return null;

            var next = args[i + 1];
            if (string.IsNullOrWhiteSpace(next)) return null;
            if (next.StartsWith("-", StringComparison.Ordinal)) return null;

            return next;
        }
    }
}
