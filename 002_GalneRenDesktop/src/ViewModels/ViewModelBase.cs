using CommunityToolkit.Mvvm.ComponentModel;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Gemeinsame Basis der ViewModels.</summary>
public class ViewModelBase : ObservableObject;
