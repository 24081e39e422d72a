/*
 * Holds a name and number and renders them as one display string.
 */
namespace ZenveRo.varie
{
    public class CChiamante
    {
        public string Nome { get; set; }
        public string Numero { get; set; }

        /// <summary>
        /// Joins the non-empty parts with "-". "A" and "100" give "A-100", Numero alone gives
        /// "100", and both empty give "".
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
            return iRet;
        }
    }
}
