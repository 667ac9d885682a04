/*
 * Reads and writes plain text on the macOS general pasteboard under the string type.
 */
using System;
using AppKit;

namespace Galvira.AppBase.Apple
    {
    public class AppClipboardImpl : AppClipboard
        {
        public AppClipboardImpl()
            {
            }
        
        
          
        public override string GetText()
              {
              return NSPasteboard.GeneralPasteboard.GetStringForType((string)NSPasteboardType.String.GetConstant());
              }
        
        
        public override bool SetText(string sText)
              {
              // The pasteboard must be cleared before new data is written. A null text is stored
              // as an empty string, and the return value reports whether the write took.
              NSPasteboard.GeneralPasteboard.ClearContents();
              return NSPasteboard.GeneralPasteboard.SetStringForType(sText ?? string.Empty, (string)NSPasteboardType.String.GetConstant());
              }
        }
    }
