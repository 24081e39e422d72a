/*
 * Holds a window's size and position, clamping width to at least 781 and height to at least 432 on
 * every assignment, including through the four-argument constructor. Top and Left are stored
 * without any check.
 */
namespace TLauncher.Configurazione
{
    public class CDimensioniForm
    {
        private const int _larghezzaMinima = 781;
        private const int _altezzaMinima = 432;

        /// <summary>
        /// Starts at the minimum, so a default-constructed instance already meets the clamp.
        /// </summary>
        private int _larghezza = _larghezzaMinima;
        public int Larghezza
        {
            get { return _larghezza; }
            set { _larghezza = value < _larghezzaMinima ? _larghezzaMinima : value; }
        }

        private int _altezza = _altezzaMinima;
        public int Altezza
        {
            get { return _altezza; }
            set { _altezza = value < _altezzaMinima ? _altezzaMinima : value; }
        }

        public int Top { get; set; }

        public int Left { get; set; }

        public CDimensioniForm()
        { }

        public CDimensioniForm(int larghezza, int altezza, int top, int left)
        {
            Larghezza = larghezza;
            Altezza = altezza;
            Top = top;
            Left = left;
        }
    }
}
