using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Torritix.GalveVex.Tests")]
