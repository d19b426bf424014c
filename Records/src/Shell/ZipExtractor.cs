using System;
using System.IO;
using Ionic.Zip;
using App.Strings;

namespace Shell
{
    /// <summary>
    /// Classe de manipulation des zip.
    /// </summary>
    public static class ZipExtractor
    {
        /// <summary>
        /// Décompresse un fichier zip.
        /// </summary>
        /// <param name="archivePath">Chemin complet de l'archive à dézipper.</param>
		/// <param name="destinationPath">Chemin complet du répertoire vers lequel les fichiers doivent être dézippés.</param>
		/// <param name="extractExistingFileAction">Action à appliquer lorsqu'un fichier à extraire existe déjà. Par défaut: <see cref="ExtractExistingFileAction.DoNotOverwrite"/>.</param>
		/// <param name="password">Optionnellement le mot de passe utilisé sur le zip. Null par défaut si aucun mot de passe est utilisé.</param>
		/// <exception cref="ArgumentException">
		/// On lève une exception de ce type dans les cas relatifs aux paramètres d'entrée ainsi qu'à la structure du fichier zip passé en paramètre.
		/// </exception>
		/// <exception cref="FileNotFoundException">
		/// On lève une exception de ce type lorsqu'un problème avec le fichier zip existe.
		/// </exception>
		/// <exception cref="InvalidDataException">
		/// Si le nom ou d'un chemin dans le fichier est absolu, on lève une exception de ce type car on ne l'accepte pas.
		/// De même, si le fichiers se résout à un chemin hors du dossier de dezippage.
		/// </exception>
		public static void ExtractAll(string archivePath, string destinationPath, ExtractExistingFileAction extractExistingFileAction = ExtractExistingFileAction.DoNotOverwrite, string password = null)
        {
			if (string.IsNullOrWhiteSpace(archivePath))
				throw new ArgumentException(StringTable.ArchivePathMissingMessage(), StringTable.ArchivePathParameterName());

			if (string.IsNullOrWhiteSpace(destinationPath))
				throw new ArgumentException(StringTable.DestinationPathMissingMessage(), StringTable.DestinationPathParameterName());

			// The existence check comes before the folder is created, so a missing archive leaves
			// no new directory behind.
			if (!File.Exists(archivePath))
				throw new FileNotFoundException(StringTable.ArchiveNotFoundMessage(), archivePath);

			// Si le répertoire de destination n'existe pas on le crée.
			Directory.CreateDirectory(destinationPath);

			// Sur la destination finale, assurez-vous que le chemin se termine par un séparateur.
			string destinationDir = Path.GetFullPath(destinationPath);
			// The trailing separator makes the prefix test match whole folder names. Without it,
			// "C:\data" would also accept "C:\data-old\x".
			if (!destinationDir.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
				destinationDir += Path.DirectorySeparatorChar;

			// On ouvre le zip en mode lecture.
			using (ZipFile zip = ZipFile.Read(archivePath))
			{
				// Optionnellement on passe le mot de passe.
				if (!string.IsNullOrEmpty(password))
					zip.Password = password;

				// Pour chaque fichier dans le zip.
				foreach (ZipEntry entry in zip)
				{
					// On vérifie le fichier.
					VerifierEntreeZip(entry, destinationDir);
				}

				// On ne fait une extraction que si on a validé tous les fichiers.
				// Pour chaque fichier dans le zip.
				foreach (ZipEntry entry in zip)
				{
                    // Dezippage.
                    entry.ExtractWithPassword(destinationPath, extractExistingFileAction, password);
				}
			}
		}

		/// <summary>
		/// Checks are done on strings only and nothing is written here. The first bad entry throws
		/// and stops the whole extraction.
		/// </summary>
		private static void VerifierEntreeZip(ZipEntry entry, string destinationDir)
		{
			// On récupère le nom du fichier.
			string fichierNom = entry.FileName;

			// On vérifie si on a un nom de fichier qui n'est pas vide (autre qu'espaces).
			if (string.IsNullOrWhiteSpace(fichierNom))
				throw new InvalidDataException(StringTable.EmptyEntryNameMessage());

			// Si le fichier est déjà un path complet.
			if (Path.IsPathRooted(fichierNom))
				throw new InvalidDataException(StringTable.RootedEntryNameMessage() + fichierNom);

			// On combine le fichier à la destination finale, pour refuser ceux qui sortiraient de l'arborescence.
			string resolvedFinalFilePath;
			// GetFullPath collapses ".." segments. Under "C:\data\", the entry "..\x.txt" resolves
			// to "C:\x.txt" and then fails the prefix test, which ignores case like Windows paths
			// do.
			try
			{
				resolvedFinalFilePath = Path.GetFullPath(Path.Combine(destinationDir, fichierNom));
			}
			catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException)
			{
				// Malformed names are rethrown as InvalidDataException, so callers get one
				// exception type for any rejected entry.
				throw new InvalidDataException(StringTable.InvalidEntryPathMessage() + fichierNom, ex);
			}

			// On vérifie que le fichier résolu fini par bien être dans le répertoire de base.
			if (!resolvedFinalFilePath.StartsWith(destinationDir, StringComparison.OrdinalIgnoreCase))
				throw new InvalidDataException(StringTable.EntryOutsideDestinationMessage() + fichierNom);
		}
	}
}
