/*
 * Plain data holders for uploaded files, giving name, path and upload time. MediaFile also marks
 * whether the file is a video.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using GaldaTia.Models;

namespace GaldaTia.ViewModels
{
    public class MediaFile
    {
        public string   FileName   { get; set; }
        public string   FilePath   { get; set; }
        public DateTime UploadDate { get; set; }
        public bool     IsVideo    { get; set; }
    }

    public class AuthDocFile
    {
        public string   FileName   { get; set; }
        public string   FilePath   { get; set; }
        public DateTime UploadDate { get; set; }
    }
}
