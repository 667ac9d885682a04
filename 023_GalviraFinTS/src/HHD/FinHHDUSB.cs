/*
 * Connects to a Secoder-capable HHD attached through a PC/SC smart-card reader and relays command
 * APDUs to it. The card resource manager is obtained at construction. The card connection is
 * opened lazily by CheckPresence or TransmitSecoderAPDU through _ConnectDevice, which probes each
 * reader with a Secoder info command and keeps the first one that answers. Each command is
 * transmitted on a thread-pool thread, and the reply is posted to ReceiveAPDU through the
 * synchronization context captured at construction. Dispose releases the card connection before
 * the resource manager.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Galvira.FinTS;
using Galvira.SmartCard;

namespace Galvira.FinTS.HHD
{
    /// <summary>
    /// USB-connected HHD.
    /// </summary>
    public class FinHHDUSB : FinHHD
    {
        /// <summary>
        /// Null means smart-card access is unavailable; IsSupported, CheckPresence and
        /// TransmitSecoderAPDU each test it before anything else.
        /// </summary>
        private SCardResourceManager m_aCardResourceManager;
        /// <summary>
        /// Set only after a reader has answered the Secoder info probe; null means no device is
        /// connected yet.
        /// </summary>
        private CardExpress m_aCard;
        private string m_sDeviceName;
        private SynchronizationContext m_aUISyncContext;


        // Constructor.

        public FinHHDUSB()
            : base()
        {
            m_aCardResourceManager = FinSecurityMediaSmartCard.GetCardResourceManager();
            m_aUISyncContext = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        public override void Dispose()
        {
            // The card is released first because it was created from the resource manager that is
            // released next.
            _DisposeDevice();

            if (m_aCardResourceManager != null)
            {
                m_aCardResourceManager.Dispose();
                m_aCardResourceManager = null;
            }

            base.Dispose();
        }

        protected override bool CheckPresence()
        {
            if (m_aCardResourceManager == null)
                return false; // Not supported.

            if (m_aCard == null)
                _ConnectDevice();

            return m_aCard != null;
        }

        public override bool IsSupported { get { return m_aCardResourceManager != null; } }

        public override string DeviceName { get { return m_sDeviceName;  } }

        protected override FinHHDError TransmitSecoderAPDU(
            Byte[] vbCommandAPDU)
        {
            if (m_aCardResourceManager == null)
                return FinHHDError.NotConnected;

            if (m_aCard == null)
            {
                FinHHDError aErrorCode = _ConnectDevice();
                if (aErrorCode != FinHHDError.Success)
                    return aErrorCode;
            }

            // Transmit the APDU on a background thread and deliver the response on the UI thread.
            ThreadPool.QueueUserWorkItem((q) =>
            {
                Byte[] vbResponseData = null;
                int nSW = _TransmitAPDU(m_aCard, vbCommandAPDU, out vbResponseData);
                // A status of 0 or 1 with no data is rewritten as a 0x9000 reply carrying that
                // value as its second data byte: SW 1 becomes data {0x00, 0x01} with SW 0x9000.
                if ((nSW == 0) || (nSW == 1))
                {
                    if ((vbResponseData == null) || (vbResponseData.Length == 0))
                    {
                        vbResponseData = new byte[] { 0x00, (byte)nSW };
                        nSW = 0x9000;
                    }
                }

                // The context is captured in the constructor, so replies reach the thread that
                // created this object; if that thread had no context, replies are delivered on a
                // thread-pool thread.
                m_aUISyncContext.Post((r) =>
                {
                    ReceiveAPDU(nSW, vbResponseData);
                }, null);
            });

            // Success here only means the work was queued; the transmission's real result arrives
            // later through ReceiveAPDU.
            return FinHHDError.Success;
        }

        private FinHHDError _ConnectDevice()
        {
            // Drops any earlier connection, so a failed attempt leaves m_aCard null and the next
            // call retries.
            _DisposeDevice();

            // Create a reader.
            CardExpress aCard = new CardExpress(m_aCardResourceManager);

            // List the available card readers.
            List<string> aReaderNameList = new List<string>();
            try
            {
                // A failure to list readers is treated like an empty list and reported as
                // NotConnected.
                m_aCardResourceManager.ListReaders(aReaderNameList);
            }
            catch { }

            if (aReaderNameList.Count == 0)
                return FinHHDError.NotConnected;

            // One CardExpress object is reused for every reader, and a reader that fails the probe
            // is disconnected before the next one is tried.
            foreach (var sReaderName in aReaderNameList)
            {
                bool fSuccess = false;
                try
                {
                    fSuccess = aCard.Connect(sReaderName, SCardAccessMode.Shared, 
                        SCardProtocolIdentifiers.T0 | SCardProtocolIdentifiers.T1);
                }
                catch { }

                if (fSuccess)
                {
                    // Probe for the device with a Secoder info command.
                    Byte[] vbCommandAPDU = BuildSecoderInfoAPDU();

                    // Transmit APDU and get response.
                    Byte[] vbResponseData = null;
                    int nSW = _TransmitAPDU(aCard, vbCommandAPDU, out vbResponseData);
                    // Any status from 0x9000 to 0x9FFF counts as success, but only if the info
                    // response also parses.
                    if ((nSW >= 0x9000) && (nSW <= 0x9fff) &&
                        (ParseSecoderInfoAPDU(vbResponseData) != null))
                    {
                        m_aCard = aCard;
                        m_sDeviceName = sReaderName;
                        return FinHHDError.Success;
                    }

                    // Otherwise, failed, so disconnect.
                    try
                    {
                        aCard.Disconnect(SCardDisposition.LeaveCard); // Ignore error.
                    }
                    catch { }
                }
            }

            // Discard reader on failure.
            aCard.Dispose();
            // Reached when readers exist but none connected or answered the probe, which is
            // distinct from the NotConnected result for an empty reader list.
            return FinHHDError.Failure;
        }

        private void _DisposeDevice()
        {
            if (m_aCard != null)
            {
                // Disconnect is called only on a live connection; Dispose runs either way.
                if (m_aCard.IsConnected)
                    m_aCard.Disconnect(SCardDisposition.LeaveCard);

                m_aCard.Dispose();
                m_aCard = null;
            }
        }

        private static int _TransmitAPDU(
            CardExpress aCard, 
            Byte[] vbCommandAPDU,
            out Byte[] vbResponseData)
        {
            int nSW;
            try
            {
                CardCommandAPDU aCommand = CardCommandAPDU.ParseBytes(vbCommandAPDU);
                aCommand.AlwaysExtended = true;
                CardResponseAPDU aResponse = aCard.TransmitAPDU(aCommand);

                nSW = aResponse.SW;
                vbResponseData = aResponse.GetData(); // APDU data.
            }
            catch
            {
                // Any exception from parsing or transmission becomes status 0x6A80 with null data,
                // so both the probe and the background transmit receive a status instead of an
                // exception.
                nSW = 0x6A80;
                vbResponseData = null;
            }
            return nSW;
        }
    }
}
