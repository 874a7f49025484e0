/*
 * Event data carrying the AutoX processing status read from a frame.
 */
using Fenreria.Interfaces;
using System;

namespace Fenreria.UI.Client.Controllers
{
  public class AutoXEventArgs : EventArgs
  {
    public ProcessingStatus AutoXStatus { get; set; }
  }
}
