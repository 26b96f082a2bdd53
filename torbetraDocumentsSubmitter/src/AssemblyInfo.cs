using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("torbetraDocumentsSubmitter.Tests")]
