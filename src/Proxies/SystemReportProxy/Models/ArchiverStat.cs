/*
 * Describes one archiver's statistics within a report. It covers the agent it runs as, camera
 * counts, disk use, data rates, memory, cloud backlog and last-24-hour counters, with encoder and
 * disk figures for each disk group nested under DiskGroup. Unlike Agent, none of its own
 * properties carries a collection-policy attribute, because the whole list is tagged on
 * ArchiverStatsReport. Nullable members stay null when no value is set.
 */
using System;
using System.Collections.Generic;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class ArchiverStat
    {
        public Agent Agent { get; set; }

        public int ActiveCameras { get; set; }

        public int ArchivingCameras { get; set; }

        public long AverageDiskUsagePerDay { get; set; }

        public long AverageDiskUsagePerCameraDay { get; set; }

        /// <summary>
        /// Spans are kept as text rather than TimeSpan, so whatever format the sender writes passes
        /// through unparsed.
        /// </summary>
        public string ArchivingSpan { get; set; }

        public double ArchiverReceivingRate { get; set; }

        public double ArchiverWritingRate { get; set; }

        public double ComputerNetworkTrafficIn { get; set; }

        public double ComputerNetworkTrafficOut { get; set; }

        public int WorstCaseBandwidthKbitSec { get; set; }

        public string EstimatedRemainingRecordingSpan { get; set; }

        /// <summary>
        /// Despite the singular name this is a sequence, and each DiskGroup in it pairs encoder
        /// statistics with disk statistics.
        /// </summary>
        public IEnumerable<DiskGroup> DiskGroup { get; set; }

        public string ProcessRunningTimeFromStartup { get; set; }

        public long? PhysicalMemoryAllocatedInBytes { get; set; }

        public long? PeakPhysicalMemoryAllocatedInBytes { get; set; }

        public int? TotalQueueFullCountLast24Hrs { get; set; }

        /// <summary>
        /// As an int, this byte total can reach at most 2,147,483,647, about 2 GiB, while the
        /// memory figures above use long?.
        /// </summary>
        public int? TotalFrameHolderSizeInBytes { get; set; }

        public int? TotalFramesInFrameHoldersCount { get; set; }

        public int? TotalRecordingProblemCountLast24Hrs { get; set; }

        public int? TotalRecordingStateChangeCountLast24Hrs { get; set; }

        public int? TotalFrameContainerErrorCountLast24Hrs { get; set; }

        public int? TotalDeviceNotRunningCountLast24Hrs { get; set; }

        public int? TotalMotionCountLast24Hrs { get; set; }

        public int? SetConfigCountLast24Hrs { get; set; }

        public int? OmnicastEventCountLast24Hrs { get; set; }

        public int? FilesDeletedOnDiskFullCountLast24Hrs { get; set; }

        public int? FilesDeletedOnExpirationCountLast24Hrs { get; set; }

        public int? PacketsLostCountLast24Hrs { get; set; }

        public int? PacketsLostEventCountLast24Hrs { get; set; }

        public DateTime? DateTimeOfLastDbQueueDelay { get; set; }

        /// <summary>
        /// The cloud backlog fields form a group of count, byte size and oldest file start time,
        /// and the upload speed below comes with its own start and end times.
        /// </summary>
        public int? CloudArchivesBacklogFilesCount { get; set; }

        public long? CloudArchivesBacklogSizeInBytes { get; set; }

        public DateTime? CloudArchivesBacklogOldestFileStartTime { get; set; }

        public int? CloudArchivesUploadSpeedInBytesPerSecond { get; set; }

        public DateTime? CloudArchivesUploadSpeedStartTime { get; set; }

        public DateTime? CloudArchivesUploadSpeedEndTime { get; set; }
    }
}
