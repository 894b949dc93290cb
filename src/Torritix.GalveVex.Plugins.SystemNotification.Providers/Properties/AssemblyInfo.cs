using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Torritix.GalveVex.Collectors.Tests")]
