using System.Reflection;
using System.Runtime.CompilerServices;

// ProductInfoService shows the file version and copyright on the About page.
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: AssemblyCopyright("Copyright © Torritix Inc.")]

// The tests read the page's view model where AboutView (WPF) reads it.
[assembly: InternalsVisibleTo("NGA.ThickClient.Tests")]
