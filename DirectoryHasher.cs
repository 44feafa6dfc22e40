using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

internal sealed class DirectoryHasher : IUrlResolver
{
	private static readonly IReadOnlyCollection<Regex> includePatterns = new Regex[3]
	{
		new Regex(ResourceStrings2.awt(1517522949), RegexOptions.IgnoreCase | RegexOptions.Compiled),
		new Regex(ResourceStrings2.awt(1517523001), RegexOptions.IgnoreCase | RegexOptions.Compiled),
		new Regex(ResourceStrings2.awt(1517523037), RegexOptions.IgnoreCase | RegexOptions.Compiled)
	};

	private sealed class HashContext
	{
		public Uri BaseUri;

		public Action<string> Progress;

		internal bool IsIncluded(string path)
		{
			FileEntry fileEntry = new FileEntry
			{
				Path = path,
				Context = this
			};
			return includePatterns.Any(fileEntry.Matches);
		}

		internal string Report(string path)
		{
			if (Progress != null)
			{
				Progress("\t" + BaseUri.MakeRelativeUri(new Uri(path, UriKind.Absolute))?.ToString());
			}
			return path;
		}
	}

	private sealed class FileEntry
	{
		public string Path;

		public HashContext Context;

		internal bool Matches(Regex pattern)
		{
			// Patterns are matched against the path relative to the base folder, which is why the
			// base must end with a separator.
			return pattern.IsMatch(Path.Substring(Context.BaseUri.LocalPath.Length));
		}
	}

	internal sealed class ConcatenatedFileStream : Stream
	{
		private readonly IEnumerator<string> files;

		private Stream current;

		public override bool CanRead => true;

		public override bool CanSeek => false;

		public override bool CanWrite => false;

		public override long Length => throw new NotSupportedException();

		public override long Position
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public ConcatenatedFileStream(IEnumerable<string> paths)
		{
			if (paths == null)
			{
				throw new ArgumentNullException(ResourceStrings2.awt(1517522974));
			}
			files = paths.GetEnumerator();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int total;
			int read;
			// The loop fills the whole request across file boundaries, opening the next file
			// whenever the current one runs out. It returns less than count only when every file
			// has been read.
			for (total = 0; (read = total + (current?.Read(buffer, offset + total, count - total) ?? 0)) < count; total = read)
			{
				current?.Dispose();
				current = null;
				if (!files.MoveNext())
				{
					break;
				}
				// A null path is read as an empty file.
				current = (files.Current != null) ? File.OpenRead(files.Current) : null;
			}
			return read;
		}

		public override void Flush()
		{
			throw new NotSupportedException();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				current?.Dispose();
			}
		}
	}

	public DirectoryHasher()
	{
	}

	public string Resolve(string directory = null, Action<string> progress = null)
	{
		HashContext context = new HashContext
		{
			Progress = progress
		};
		directory = new DirectoryInfo(directory ?? System.AppContext.BaseDirectory).FullName;
		// A trailing separator is needed so that MakeRelativeUri and the Substring in Matches
		// treat the folder as the base.
		directory = (directory.EndsWith(ResourceStrings2.awt(1517523067)) || directory.EndsWith(ResourceStrings2.awt(1517523043))) ? directory : (directory + ResourceStrings2.awt(1517523043));
		context.BaseUri = new Uri(directory, UriKind.Absolute);
		// Paths are sorted with ordinal-free string order, so the hash depends only on file names
		// and contents and not on enumeration order.
		IEnumerable<string> includedFiles = Directory.EnumerateFiles(directory, ResourceStrings2.awt(1517523051), SearchOption.AllDirectories).Where(context.IsIncluded).OrderBy((string path) => path)
			.Select(context.Report);
		using SHA256 hasher = SHA256.Create();
		using ConcatenatedFileStream stream = new ConcatenatedFileStream(includedFiles);
		// All included files are hashed as one stream, so a change to any file, or to which files
		// are included, changes the result.
		return Convert.ToBase64String(hasher.ComputeHash(stream));
	}
}
