/*
 * Two file streams that can spread data over a numbered series of files when the path has a run of
 * '?' characters after its first character. GetNewStream replaces that run with a zero-padded
 * counter, closes the current stream and opens the next file. The input stream moves to the next
 * file each time the current one is drained, and stops when a later file can't be opened. The
 * output stream writes at most filesize bytes to each file before moving on. Both keep the
 * template path in filename, and both report the count of numbered files opened through
 * GetFileCnt.
 */
namespace nsoftware.core {
  using System;
  using System.IO;
  using nsoftware.core.j2cs;

  class NetcodeFileInputStream : CoreStream {
    private String filename = "";
    private CoreStream stream;
    private bool moreFiles;
    private int fileCnt;

    public NetcodeFileInputStream(String filename) {
      this.filename = filename;
      GetNewStream(filename);
    }

    private void GetNewStream(String filename) {
      bool exists = false;
      // Only the first file must exist. Later files that fail to open end the series instead of
      // throwing.
      bool first = fileCnt == 0;
      try {
        if (stream != null) {
          stream.Close();
        }
      } catch (IOException) {
        throw new CoreException(304, "Error closing file \"" + filename + "\".");
      }

      // For example, "log??.txt" with fileCnt 3 opens "log03.txt". When the counter has more
      // digits than there are '?' characters, no padding is added, so fileCnt 123 gives
      // "log123.txt".
      if (filename.IndexOf("?", StringComparison.Ordinal) > 0) {
        moreFiles = true;
        int pos = filename.IndexOf("?", StringComparison.Ordinal);
        int cnt = 0;
        for (int i = pos; i < filename.Length; i++) {
          if (filename[i] != '?') {
            break;
          }

          cnt++;
        }

        String append = fileCnt + "";
        for (; cnt > append.Length; append = "0" + append) {
        }

        filename = filename.Substring(0, pos) + append + filename.Substring(pos + cnt);
        fileCnt++;
      }

      JavaFile f = new JavaFile(filename);
      exists = f.Exists();

      if (first && !exists) {
        throw new CoreException(4, "File \"" + filename + "\" does not exist.");
      }

      try {
        this.stream = new BufferedInputStream(new FileInputStream(filename));
      } catch (IOException) {
        // A failed later file ends the series. The counter is stepped back, so GetFileCnt counts
        // only the files that were opened.
        if (!first) {
          this.stream = null;
          this.moreFiles = false;
          this.fileCnt--;
        } else {
          throw new CoreException(4, "Cannot open file \"" + filename + "\" for reading.");
        }
      }
    }

    override public int Read() {
      // Available() may itself open the next file. This check then moves on again only if that
      // file also has nothing left.
      if (moreFiles && Available() == 0) {
        GetNewStream(filename);
      }

      if (stream != null) {
        return stream.Read();
      }

      return -1;
    }

    override public int Read(byte[] b) {
      return Read(b, 0, b.Length);
    }

    /// <summary>
    /// Bytes are pulled one at a time through Read(), so a request can span a file boundary. It
    /// returns -1 only when no byte at all could be read. Otherwise it returns how many bytes were
    /// stored.
    /// </summary>
    public override int Read(byte[] b, int off, int len) {
      if (b == null) {
        throw new NullReferenceException();
      } else if ((off < 0) || (off > b.Length) || (len < 0) || ((off + len) > b.Length) || ((off + len) < 0)) {
        throw new Exception();
      } else if (len == 0) {
        return 0;
      }

      int c = Read();
      if (c == -1) {
        return -1;
      }

      b[off] = (byte)c;

      int i = 1;
      try {
        for (; i < len; i++) {
          c = Read();
          if (c == -1) {
            break;
          }

          if (b != null) {
            b[off + i] = (byte)c;
          }
        }
      } catch (IOException) {
        // ignore
      }


      return i;
    }

    public override long Skip(long n) {
      return stream.Skip(n);
    }

    public override int Available() {
      // moreFiles is cleared whenever opening a later file fails and leaves stream null, so stream
      // is not null when this check runs.
      if (moreFiles && stream.Available() == 0) {
        GetNewStream(filename);
      }

      if (stream != null) {
        return stream.Available();
      }

      return 0;
    }

    public override void Close() {
      if (stream != null) {
        stream.Close();
      }
    }

    public override bool MarkSupported() {
      return stream.MarkSupported();
    }

    public int GetFileCnt() {
      return fileCnt;
    }

  }

  class NetcodeFileOutputStream : CoreStream {
    private String filename = "";
    private bool overwrite;

    private long filesize = 0;
    private long bytecount;
    private int fileCnt;

    internal CoreStream stream;

    public NetcodeFileOutputStream(String filename, long filesize, bool overwrite) {
      // A size limit is kept only when the path has a '?' run after its first character. Without
      // one, all output goes to a single unbounded file.
      this.filesize = filename.IndexOf("?", StringComparison.Ordinal) > 0 ? filesize : 0;
      this.filename = filename;
      this.overwrite = overwrite;
      GetNewStream(filename);
    }

    private void GetNewStream(String filename) {
      try {
        if (stream != null) {
          stream.Close();
        }
      } catch (IOException) {
        throw new CoreException(304, "Error closing file \"" + filename + "\".");
      }

      bytecount = 0;

      if ((filesize > 0) && (filename.IndexOf("?", StringComparison.Ordinal) > 0)) {
        int pos = filename.IndexOf("?", StringComparison.Ordinal);
        int cnt = 0;
        for (int i = pos; i < filename.Length; i++) {
          if (filename[i] != '?') {
            break;
          }

          cnt++;
        }

        String append = fileCnt + "";
        for (; cnt > append.Length; append = "0" + append) {
        }

        filename = filename.Substring(0, pos) + append + filename.Substring(pos + cnt);
        fileCnt++;
      }

      JavaFile f = new JavaFile(filename);
      bool exists = f.Exists();
      // Each numbered file is checked on its own, so a series can stop partway through with this
      // exception.
      if (!overwrite && exists) {
        throw new CoreException(8, "File \"" + filename + "\" exists and Overwrite is set to false.");
      }

      try {
        this.stream = new BufferedOutputStream(new FileOutputStream(filename));
      } catch (IOException) {
        throw new CoreException(3, "Cannot create file \"" + filename + "\".");
      }
    }

    override public void Write(String s) {
      Write(Converter.GetDefaultEncoding().GetBytes(s));
    }

    override public void Write(long i) {
      Write((int)i);
    }

    override public void Write(char c) {
      Write((int)c);
    }

    override public void Write(byte[] b) {
      Write(b, 0, b.Length);
    }

    override public void Write(byte[] b, int off, int len) {
      if (b == null) {
        throw new NullReferenceException();
      } else if ((off < 0) || (off > b.Length) || (len < 0) ||
                 ((off + len) > b.Length) || ((off + len) < 0)) {
        throw new Exception();
      } else if (len == 0) {
        return;
      }

      // Each chunk is capped at the room left in the current file. For example, with filesize 100,
      // bytecount 90 and len 25, the loop writes 10 bytes, opens the next file, then writes 15.
      while (len > 0) {
        int toWrite = len;
        if (filesize > 0) {
          toWrite = (int)Math.Min(len, filesize - bytecount);
        }

        stream.Write(b, off, toWrite);

        off += toWrite;
        len -= toWrite;
        bytecount += toWrite;

        // The switch happens as soon as a file is full, before any more data is written.
        if ((filesize > 0) && (bytecount >= filesize)) {
          GetNewStream(filename);
        }
      }
    }

    override public void Flush() {
      stream.Flush();
    }

    override public void Close() {
      stream.Close();
    }

    public override void Write(int val) {
      // Here the next file is opened only just before a byte that would exceed the limit, not
      // right after the limit is reached.
      if ((filesize > 0) && (bytecount >= filesize)) {
        GetNewStream(filename);
      }

      try {
        stream.Write(val);
      } catch (IOException) {
        throw new CoreException(3, "Cannot create file \"" + filename + "\".");
      }


      bytecount++;
    }

    public int GetFileCnt() {
      return fileCnt;
    }
  }
}
