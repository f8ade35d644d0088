using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Markup;

namespace AnalyseTool.Services
{
    /// <summary>
    /// XAML에서:
    ///   ToggleButton.IsChecked="{xaml:Bind eye_off_mode}"
    ///   TextBox.Text="{xaml:Bind log.maxFileSizeMB, Mode=TwoWay}"
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public sealed class BindExtension : MarkupExtension
    {
        [ConstructorArgument("settingsPath")]
        public string SettingsPath { get; set; }

        [System.ComponentModel.DefaultValue(BindingMode.TwoWay)]
        public BindingMode Mode { get; set; } = BindingMode.TwoWay;

        [System.ComponentModel.DefaultValue(UpdateSourceTrigger.PropertyChanged)]
        public UpdateSourceTrigger UpdateSourceTrigger { get; set; } = UpdateSourceTrigger.PropertyChanged;

        public BindExtension() { }

        public BindExtension(string settingsPath)
        {
            SettingsPath = settingsPath;
        }

        /// <summary>
        /// Binds to Value on a new SettingsNode for each use, and converts the stored token to the
        /// target type.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // An empty or blank path fails when the markup is loaded.
            if (string.IsNullOrWhiteSpace(SettingsPath))
                throw new ArgumentNullException(nameof(SettingsPath));

            // 디자인 타임/초기 로딩 시에는 파일이 채워지지 않을 수 있으므로,
            // Loaded 이후의 값(초기 로딩 트리거 X)로 바인딩하고
            // Settings.Changed로 즉시 갱신됩니다.
            var source = new SettingsNode(SettingsPath);
            var b = new Binding("Value")
            {
                Source = source,
                Mode = Mode,
                UpdateSourceTrigger = UpdateSourceTrigger,
                Converter = SettingsValueConverter.Instance
            };
                        
            return b.ProvideValue(serviceProvider);
        }
    }

    /// <summary>
    /// 특정 경로를 바라보는 Node. Settings.Changed에 연동됩니다.
    /// 바인딩은 이 Node의 Value 프로퍼티를 사용합니다.
    /// </summary>
    public sealed class SettingsNode : INotifyPropertyChanged
    {
        private readonly string _path;

        public SettingsNode(string path)
        {
            _path = path;
            // Subscribes to a static event, so the node stays referenced by Settings for as long
            // as the process runs.
            Settings.Changed += OnSettingsChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        private void OnSettingsChanged(object sender, SettingsChangedEventArgs e)
        {
            // Paths are compared without regard to case, but lookups in the data are
            // case-sensitive. Only an exact path match refreshes, so a change to a parent or child
            // path does not.
            if (string.Equals(e.Path, _path, StringComparison.OrdinalIgnoreCase))
                Raise(nameof(Value));
        }

        public object Value
        {
            get
            {
                // Reads the setting each time the binding asks for it. Before Initialize, Data
                // cannot be read.
                var token = Settings.GetToken(_path);
                // 원시 토큰 반환(문자열/숫자/불리언) → Converter가 캐스팅 책임
                return token;
            }
            set
            {
                // Writes and saves the file on every change. With
                // UpdateSourceTrigger.PropertyChanged that happens on each keystroke.
                Settings.SetPath(_path, value);
                // 값 변경으로 인한 저장은 위 경로 함수에서 수행
                // PropertyChanged는 Settings.Changed 이벤트로 돌아와 Raise됨
            }
        }
    }

    /// <summary>
    /// JToken(또는 null) ↔ 대상 타입 변환기
    /// </summary>
    public sealed class SettingsValueConverter : IValueConverter
    {
        public static readonly SettingsValueConverter Instance = new SettingsValueConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var token = value as JToken;

            // Nullable 처리
            var isNullable = Nullable.GetUnderlyingType(targetType) != null;
            var t = isNullable ? Nullable.GetUnderlyingType(targetType) : targetType;

            // A missing value or a JSON null becomes the type's default, such as false or 0, or
            // null for a Nullable target.
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
            {
                // 기본값(bool=false, 등) or Nullable이면 null
                if (!isNullable)
                    return GetDefault(t);   // ✅ 항상 bool 등 값형의 기본값을 반환
                return null;                // ✅ Nullable<T>만 null 허용
            }

            try
            {
                var converted = token.ToObject(t);
                // A value that fails to convert gives the default instead of breaking the binding.
                return converted ?? (isNullable ? null : GetDefault(t));
            }
            catch
            {
                // 변환 실패: 기본값 반환
                return isNullable ? null : GetDefault(t);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // UI → JSON으로 쓸 때는 값을 그대로 넘기고
            // 실제 저장은 Node.set(Value) 단계에서 수행하므로 여기서는 값만 반환
            return value;
        }

        private static object GetDefault(Type t) => t.IsValueType ? Activator.CreateInstance(t) : null;
    }
}
