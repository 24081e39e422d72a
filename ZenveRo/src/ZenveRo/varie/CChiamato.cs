/*
 * Like CChiamante, holds a name and number, plus a Tag, all rendered as one display string.
 */
namespace ZenveRo.varie
{
    public class CChiamato
    {
        public string Nome { get; set; }
        public string Numero { get; set; }
        public string Tag { get; set; }

        /// <summary>
        /// Builds "Nome-Numero" from the non-empty parts, then appends "(Tag)", with a space before
        /// it if text precedes it. "A", "100", "x" give "A-100 (x)", and Tag alone gives "(x)".
        /// </summary>
        public override string ToString()
        {
            string iRet = "";
            if (!string.IsNullOrEmpty(Nome))
            {
                iRet = Nome;
            }
            if (!string.IsNullOrEmpty(Numero))
            {
                if (!string.IsNullOrEmpty(iRet))
                {
                    iRet += "-";
                }
                iRet += Numero;
            }
            if (!string.IsNullOrEmpty(Tag))
            {
                if (!string.IsNullOrEmpty(iRet))
                {
                    iRet += " ";
                }
                iRet += "(" + Tag + ")";
            }
            return iRet;
        }
    }
}
