using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("DRWizard.Tests")]
