/*
 * Queues text in memory and writes it on background tasks to a StreamWriter, which is UTF-8 when
 * built from a plain Stream. Writers append to buffer under bufferSync, and when buffer goes from
 * empty to non-empty a WriteImpl task starts, which swaps buffer with backbuffer and drains the
 * swapped list. Dispose waits until both lists are empty before closing the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SolvoVia.Common {
   public class AsyncBufferedWriter : TextWriter {
      readonly StreamWriter stream;
      readonly object bufferSync = new object();
      bool disposed;
      List<string> backbuffer = new List<string>();
      List<string> buffer = new List<string>();
      public AsyncBufferedWriter(Stream stream)
         : this(new StreamWriter(stream, Encoding.UTF8)) { }
      public AsyncBufferedWriter(StreamWriter stream) {
         this.stream = stream;
      }

      public override void WriteLine(string line) {
         lock (bufferSync) {
            buffer.Add(line);
            // Only the first entry of a batch starts a task; later lines join the list that task
            // will swap out.
            if (buffer.Count == 1) {
               Platform.StartTask<object>(typeof(AsyncBufferedWriter), WriteImpl);
            }
         }
      }

      public override Encoding Encoding {
         get { return stream.Encoding; }
      }

      object WriteImpl() {
         // Locking the stream serialises tasks, so two batches never interleave their output, and
         // it lets Dispose wait for a drain in progress.
         lock (stream) {
            List<string> readyBuffer;
            lock (bufferSync) {
               readyBuffer = buffer;
               buffer = backbuffer;
               backbuffer = readyBuffer;
            }
            foreach (var l in readyBuffer) {
               stream.Write(l);
               stream.Write('\n');
            }
            readyBuffer.Clear();
            stream.Flush();
         }
         return null;
      }

      protected override void Dispose(bool disposing) {
         if (disposed || !disposing)
            return;
         bool repeat;
         do {
            repeat = false;
            lock (stream) {
               repeat |= buffer.Count > 0;
               repeat |= backbuffer.Count > 0;
            }
         } while (repeat);
         stream.Dispose();
         disposed = true;
         GC.SuppressFinalize(this);
      }

      public override void Write(char value) {
         lock (bufferSync) {
            if (buffer.Count == 0) {
               buffer.Add(value.ToString());
               Platform.StartTask<object>(typeof(AsyncBufferedWriter), WriteImpl);
               return;
            }
            buffer[buffer.Count - 1] += value.ToString();
         }
      }
   }
}
