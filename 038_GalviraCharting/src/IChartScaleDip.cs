namespace Galvira.Charting {
    /// <summary>
    /// Converts between device-independent pixels and device pixels.
    /// </summary>
    public interface IChartScaleDip {
        /// <summary>
        /// Converts a value from device-independent pixels to pixels.
        /// </summary>
        /// <param name="nDip">A value in device independent pixels.</param>
        /// <returns>A value in device pixels.</returns>
        float ScaleFromDip(float nDip);

        /// <summary>
        /// Converts a value from pixels to device-independent pixels.
        /// </summary>
        /// <param name="nPixels">A value in device pixels.</param>
        /// <returns>A value in device independent pixels.</returns>
        float ScaleToDip(float nPixels);
    }
}
