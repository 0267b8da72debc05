using System.Windows;

// テーマ固有のリソースはなく、汎用リソース (Themes/Generic.xaml) はこのアセンブリにあります。
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
