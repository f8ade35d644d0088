/*
 * Carries the data-relative path that changed and its new JSON value. The value is null after
 * RemovePath, or when RaiseChanged finds the path missing.
 */
using Newtonsoft.Json.Linq;
using System;

namespace AnalyseTool.Services
{
    public sealed class SettingsChangedEventArgs : EventArgs
    {
        public SettingsChangedEventArgs(string path, JToken newValue)
        {
            Path = path;
            NewValue = newValue;
        }

        public string Path { get; }
        public JToken NewValue { get; }   // JSON 값; 호출부에서 .Value<T>() 등으로 변환
    }
}
