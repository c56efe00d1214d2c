/*
 * Keeps a name-only Lucene index of file entries and answers substring searches over it. Add and
 * AddRange queue entries, and UpdateIndex writes and commits the queue as one batch. Search opens
 * a fresh searcher on each call, so it sees only committed documents. Dispose commits the queue
 * once more before releasing the writer.
 */
namespace FindMyFiles.Model.Indexer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using NorlaVex.FileSystemScanner;
    using Lucene.Net.Analysis;
    using Lucene.Net.Analysis.Standard;
    using Lucene.Net.Documents;
    using Lucene.Net.Index;
    using Lucene.Net.QueryParsers;
    using Lucene.Net.Search;
    using Lucene.Net.Store;
    using Lucene.Net.Util;
    using Directory = Lucene.Net.Store.Directory;
    using Version = Lucene.Net.Util.Version;

    public class FileIndex:IDisposable
    {
        private IndexWriter _writer;
        private Analyzer _analyzer;
        private Directory _directory;
        private List<FileEntry> _itemsToAdd = new List<FileEntry>();

        public FileIndex(string path = @"c:\luceneindex")
        {
            InitLuceneIndex(path);
        }

        private void InitLuceneIndex(string path = @"c:\luceneindex")
        {
            const string luceneindex = @"c:\luceneindex";

            if (!System.IO.Directory.Exists(luceneindex))
            {
                System.IO.Directory.CreateDirectory(luceneindex);
            }

            _analyzer = new StandardAnalyzer(Version.LUCENE_30);
            // A RAMDirectory holds the index only in memory, so its contents are lost with this
            // object.
            _directory = new RAMDirectory();
            // Passing true starts a new, empty index.
            _writer = new IndexWriter(_directory, _analyzer, true, IndexWriter.MaxFieldLength.LIMITED);
        }
        public void Add(FileEntry entry)
        {
            _itemsToAdd.Add(entry);
        }
        public void AddRange(IEnumerable<FileEntry> entries)
        {
            _itemsToAdd.AddRange(entries);
        }
        public void UpdateIndex()
        {
            // The writer buffers up to 700 MB of added documents before flushing a segment, and
            // with compound files off each segment keeps its separate files.
            _writer.SetRAMBufferSizeMB(700);
            _writer.UseCompoundFile = false;

            //Define how much memory should be used to Create the index
            try
            {
                foreach (var item in _itemsToAdd)
                {
                    _writer.AddDocument(CreateDocument(item));
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // This runs even when AddDocument throws, so documents added before a failure are
                // still merged and committed; the queue is cleared only after a batch finishes
                // without error.
                _writer.Optimize();
                _writer.Commit();
            }
            _itemsToAdd.Clear();
        }

        private Document CreateDocument(FileEntry file)
        {
            try
            {
                var doc = new Document();
                // The name is indexed as a single untokenized term that keeps its case, and it is
                // stored so that Search can read it back.
                doc.Add(new Field("name", file.Name, Field.Store.YES, Field.Index.NOT_ANALYZED));
                return doc;
            }
            catch
            {
                throw;
            }
        }

        public void Dispose()
        {
            // Pending entries are committed first, while the writer is still usable.
            UpdateIndex();
            _analyzer.Close();
            _analyzer.Dispose();
            _writer.Dispose();
        }

        public IEnumerable<FileEntry> Search(string searchTerm)
        {
            var searcher = new IndexSearcher(_directory);
            var parser = new QueryParser(Version.LUCENE_30, "name", _analyzer)
            {
                AllowLeadingWildcard = true,
                // Names are indexed with their case, so wildcard terms keep theirs too.
                LowercaseExpandedTerms = false
            };
            // Wrapping the escaped term in asterisks makes a contains match on the whole name
            // term, and case matters: Rep finds Report.docx but not report.docx.
            var query = parser.Parse("*" + QueryParser.Escape(searchTerm) + "*");
            // At most one million hits are read; each becomes a new FileEntry with only Name
            // filled.
            var hits = searcher.Search(query, 1000000).ScoreDocs.ToList();
            List<FileEntry> lstItem = new List<FileEntry>();
            FileEntry item = null;

            for (var i = 0; i < hits.Count; i++)
            {
                item = new FileEntry();

                var doc = searcher.Doc(hits[i].Doc);
                item.Name = doc.Get("name");
                
                lstItem.Add(item);
            }
            return lstItem;
        }
    }
}
