using SydaRio.DtmManager.Gui;

// The views name the controls of SydaRio.DtmManager.Gui in XAML: UiFunctionBase loads it from the DTM's
// folder before it creates the UI.
[assembly: OnlyXamlReferenced("SydaRio.DtmManager.Gui")]
