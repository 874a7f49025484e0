/*
 * Steps through a file's frames by next, previous, first and last, with a settable current index,
 * read-only first and last indexes, and the current frame's time.
 */
using EvsaLix.Configuration;
using System;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.FileConsole
{
    public interface IFilePreview : IPersistent, ISupportServerChange
    {
        void Next();
        void Previous();
        void First();
        void Last();

        ulong CurrentFrameIndex { get; set; }
        DateTime CurrentFrameDateTime { get; }
        ulong FirstFrameIndex { get; }
        ulong LastFrameIndex { get; }
     }
}
