/*
 * Holds one encoder stream's archiving state: flags, status codes, receive and write bitrates for
 * each media type, total duration as text, and optional last-24-hour counters. Bitrates are ints
 * in bits per second, so the largest rate they can store is 2,147,483,647 bps, about 2.1 Gbit/s.
 * ArchivingStatus, RecordingState and RecordingProblem are raw ints whose codes are not defined
 * here.
 */
namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class EncoderStats
    {
        public bool Archived { get; set; }

        public int ArchivingBandwidth { get; set; }

        public int ArchivingStatus { get; set; }

        public int AudioRecvBitrate_bps { get; set; }

        public int AudioWriteBitrate_bps { get; set; }

        public bool Detected { get; set; }

        public int MetadataRecvBitrate_bps { get; set; }

        public int MetadataWriteBitrate_bps { get; set; }

        public int RecordingProblem { get; set; }

        public int RecordingState { get; set; }

        public bool Running { get; set; }

        public string TotalDuration { get; set; }

        public int VideoRecvBitrate_bps { get; set; }

        public int VideoWriteBitrate_bps { get; set; }

        public int? RecordingProblemCountLast24Hrs { get; set; }

        public int? RecordingStateChangeCountLast24Hrs { get; set; }

        public int? QueueFullCountLast24Hrs { get; set; }

        public int? FramesInFrameHoldersCount { get; set; }

        public int? FrameContainerErrorCountLast24Hrs { get; set; }

        public int? DeviceNotRunningCountLast24Hrs { get; set; }

        public int? MotionConfig { get; set; }

        public int? MotionCountLast24Hrs { get; set; }
    }
}
