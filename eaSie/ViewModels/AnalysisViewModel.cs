/*
 * Reads the analysis service's debug log stream into text blocks for display, and sets loading and
 * visibility flags around the read. LoadContentAsync pulls fixed-size character chunks.
 * FlushToCurrentBlock and CutAtLineBreak split each chunk at its last line break, and the text
 * after that break is carried into the next block. The finished blocks are published as a new
 * LogFileBlocks collection in one assignment.
 */
using eaSie.Models;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace eaSie.ViewModels
{
    public class AnalysisViewModel : BaseViewModel
    {
        #region private
        string logFileContent = "";
        bool isLoadingBlk = true;

        /// <summary>
        /// Characters requested per read; a read that returns fewer than this ends the read loop.
        /// </summary>
        const int BLOCK_SIZE = 8192;
        /// <summary>
        /// Passed to the queue's Limit to cap how many blocks are kept.
        /// </summary>
        const int MAX_BLOCKS = 250;

        readonly eaSieAppPlatforms.Interfaces.IAppAnalysis appAnalysis;
        ObservableCollection<string> logContentBlocks;
        #endregion

        #region public
        /// <summary>
        /// The setter replaces the whole collection and raises a change notification for it.
        /// </summary>
        public ObservableCollection<string> LogFileBlocks { get => logContentBlocks; private set { logContentBlocks = value; OnPropertyChanged(); } }
        public bool IsLoadingLogFileBlocks { get => isLoadingBlk; set => SetProperty(ref isLoadingBlk, value); }

        bool isLogVisible;
        public bool IsLogViewVisible { get { return isLogVisible; } set { SetProperty(ref isLogVisible, value); } }
        public string LogContent { get => logFileContent; set => SetProperty(ref logFileContent, value); }
        #endregion

        public AnalysisViewModel(eaSieAppPlatforms.Interfaces.IAppAnalysis analysis)
        {
            appAnalysis = analysis;

            LogContent = "Loading...";
        }
        public async Task<int> LoadContentAsync()
        {
            // Empties and releases the previous collection before a reload.
            if (logContentBlocks != null)
            {
                logContentBlocks.Clear();
                logContentBlocks = null;
            }

            FixedSizedQueue<string> loadedBlocksQueue = new FixedSizedQueue<string>() { Limit = MAX_BLOCKS };

            IsLoadingLogFileBlocks = true;
            IsLogViewVisible = false;
            Stream FS = appAnalysis.DebugLogStream;
            int sum = 0;

            if (FS != null)
            {
                try
                {
                    using (StreamReader srsReader = new StreamReader(FS))
                    {
                        char[] buffer = new char[BLOCK_SIZE];
                        int numCharsRead = 0;
                        StringBuilder currentBlockSb = new StringBuilder();

                        do
                        {
                            // ReadBlockAsync fills the buffer unless the stream ends, so a count
                            // below BLOCK_SIZE, including 0, means end of stream.
                            numCharsRead = await srsReader.ReadBlockAsync(buffer, 0, BLOCK_SIZE);

                            sum += numCharsRead;
                            FlushToCurrentBlock(loadedBlocksQueue, currentBlockSb, buffer, numCharsRead);
                        }
                        while (numCharsRead == BLOCK_SIZE);

                        // Text after the last line break of the final short read is still in the
                        // builder and becomes the last block.
                        if (currentBlockSb.Length > 0)
                        {
                            loadedBlocksQueue.Enqueue(currentBlockSb.ToString());
                        }
                    }
                }
                catch (Exception ex) when (ex is ArgumentException || ex is ObjectDisposedException || ex is InvalidOperationException)
                { }
                finally
                {
                    // Runs even after one of the caught read errors is swallowed, publishing
                    // whatever blocks were queued up to that point.
                    LogFileBlocks = new ObservableCollection<string>(loadedBlocksQueue.AsList());
                    IsLoadingLogFileBlocks = false;
                    
                    IsLogViewVisible = true;
                }
            }
            else
            {
                // With no stream, a single placeholder block is shown instead.
                ObservableCollection<string> NeuLogFileBlocks = new ObservableCollection<string>();
                LogFileBlocks = NeuLogFileBlocks;

                NeuLogFileBlocks.Add("No logfile available yet!");

                IsLoadingLogFileBlocks = false;
                IsLogViewVisible = true;
            }

            // Total characters read, or 0 when there was no stream.
            return sum;
        }

        static void FlushToCurrentBlock(FixedSizedQueue<string> collection, StringBuilder currentBlockSB, char[] buffer, int numCharsRead)
        {
            // Example: for buffer "ab\r\ncd", tillIndex is 3 and rest is "cd", so "ab\r" completes
            // the block, the '\n' is dropped and "cd" starts the next one.
            int tillIndex = CutAtLineBreak(buffer, numCharsRead, out string rest);
            currentBlockSB.Insert(currentBlockSB.Length, buffer, 0, tillIndex);

            // Enqueued even when empty, for example after a final read of 0 characters with
            // nothing carried over.
            collection.Enqueue(currentBlockSB.ToString());
            currentBlockSB.Clear();
            currentBlockSB.Append(rest);
        }

        static int CutAtLineBreak(char[] buffer, int numCharsRead, out string rest)
        {
            StringBuilder sb = new StringBuilder();
            int index = numCharsRead;
            rest = "";

            // Scans backwards to the last '\n' or '\r', collecting the characters after it; with
            // no break, index stays numCharsRead and rest stays empty, so the whole chunk joins
            // the current block.
            for (int i = numCharsRead - 1; i >= 0; i--)
            {
                char ch = buffer[i];
                if (ch == '\n' || ch == '\r')
                {
                    index = i;
                    rest = sb.ToString();
                    break;
                }
                else
                {
                    sb.Insert(0, ch);
                }
            }

            return index;
        }
    }
}
