namespace TLauncher.Varie
{
    /// <summary>
    /// Formati accettati dalla classe di caricamento
    /// delle immagini
    /// </summary>
    public enum TipoImmagineEnum
    {
        /// <summary>
        /// No explicit values; the position of each member is its numeric value.
        /// </summary>
        Png,
        Gif,
        Svg,
        Ico
    }
}
