/*
 * Wraps a LogDTO so it can be displayed, exposing its fields as read-only properties and choosing
 * a text color from the log level. The parameterless constructor starts from an empty LogDTO, and
 * the other wraps the one it is given.
 */
using ReactiveUI;
using System;
using System.Windows;
using System.Windows.Media;
using BraviNo.Rest.DataAccess;

namespace BraviNo.Rest.ViewModels
{
    public class LogDisplay
    {
        public string LogSource
        {
            get { return InternalDTO.LogSource; }
        }

        public string Level
        {
            // Level is the string form of the DTO's level, so TextColor matches on that text.
            get { return InternalDTO.Level.ToString(); }
        }

        public System.DateTime LogStamp
        {
            get { return InternalDTO.LogStamp; }
        }

        public string Message
        {
            get { return InternalDTO.Message; }
        }

        public int ProcessID
        {
            get { return InternalDTO.ProcessID; }
        }

        internal LogDTO InternalDTO { get; set; }

        public LogDisplay()
        {
            this.InternalDTO = new LogDTO();
        }

        public LogDisplay(LogDTO dto)
        {
            this.InternalDTO = dto;
        }

        public SolidColorBrush TextColor
        {
            get
            {
                // Only "Info" and "Warning" get their own colors, and any other level text falls
                // through to Firebrick. A new brush is built on every read.
                if (Level == "Info")
                    return new SolidColorBrush(Colors.DarkBlue);
                else if (Level == "Warning")
                    return new SolidColorBrush(Colors.DarkGoldenrod);
                else
                    return new SolidColorBrush(Colors.Firebrick);
            }
        }
    }
}
