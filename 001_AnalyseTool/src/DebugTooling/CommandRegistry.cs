/*
 * Builds every console command once per call and returns them keyed by Name, ignoring case, for
 * DebugToolHost's read loop. The startUi callback goes only to StartCommand. HelpCommand gets its
 * list after construction, because it must see the names and help texts of all commands, itself
 * included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AnalyseTool.DebugTooling.Commands;

namespace AnalyseTool.DebugTooling
{
    internal static class CommandRegistry
    {
        public static Dictionary<string, IDebugCommand> CreateDefault(Action startUi)
        {
            List<IDebugCommand> list = new()
            {
                // список команд
                new HelpCommand(),

                // отображение параметра
                new ShowCommand(),

                // установка произвольного параметра
                new SetCommand(),

                // переключение параметра
                new ToggleCommand(),

                // удаление параметра
                new RemoveCommand(),

                //  применение профиля
                new ProfileCommand(),

                // управление профилями
                new ProfilesCommand(),

                // консольный лог
                new LogCommand(),

                // показать параметры
                new OptsCommand(),

                // сохранения
                new SavesCommand(),

                // удалить сохранения
                new DeleteSaveCommand(),

                // показать локализации
                new LocalizationCommand(),

                new QCommand(),

                // сохранить
                new SaveCommand(),

                // загрузить
                new LoadCommand(),

                // точка старта
                new StartCommand(startUi),

                // закрыть
                new ExitCommand(),
            };

            // The help map keeps list order; ToDictionary here compares names with case and throws
            // if two commands share a Name.
            HelpCommand? help = list.First(x => x is HelpCommand) as HelpCommand;
            if (help != null)
                help.Commands = list.Select(x => new KeyValuePair<string, string>(x.Name, x.Help)).ToDictionary(x => x.Key, x => x.Value);

            // Lookup ignores case, so HELP and help both match; if two names differed only in
            // case, the later command in the list would replace the earlier.
            var dict = new Dictionary<string, IDebugCommand>(StringComparer.OrdinalIgnoreCase);
            foreach (var cmd in list)
                dict[cmd.Name] = cmd;

            return dict;
        }
    }
}
