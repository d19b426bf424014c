using System.Runtime.CompilerServices;

// The tests project reaches the internal FileJournal and LanguageManager.
[assembly: InternalsVisibleTo("Tests")]
