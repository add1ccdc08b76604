/*
 * Mutable data holder for one desktop ad slot. Its defaults describe a generic placeholder slot
 * with an empty image and target.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GaldaTia.Services
{
    public sealed class DesktopAdBanner
    {
        public int Id { get; set; }
        public string Title { get; set; } = "مساحة إعلانية ذكية";
        public string Subtitle { get; set; } = "سيظهر هنا إعلان من الموقع عند توفر حملة مناسبة.";
        public string CtaText { get; set; } = "إعلان";
        public string ImageUrl { get; set; } = "";
        public string ImagePath { get; set; } = "";
        public string TargetUrl { get; set; } = "";
        public string Placement { get; set; } = "desktop_portal_bottom_banner";
        public int Priority { get; set; }
        /// <summary>
        /// False unless set; the default texts alone do not mark an instance as a placeholder.
        /// </summary>
        public bool IsPlaceholder { get; set; }
    }
}
