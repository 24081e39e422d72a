/*
 * Merges several PDF files into one output file and deletes each source file once its pages have
 * been copied. It first checks the output path against the overwrite flag, then opens each input
 * in import mode, appends all of its pages in list order, and saves the result. Any exception is
 * turned into an error result, not thrown.
 */
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;

namespace TLauncher.varie
{
    public static class CUtilityPdf
    {
        public static CResult<string> MergePdfDocuments(List<string> pElencoPdfTemp, string pOutputFileName, bool pSovrascrivi = false)
        {
            try
            {
                // When overwriting is not allowed and the output file already exists, nothing is
                // merged and no input is deleted.
                if (!pSovrascrivi)
                {
                    if (System.IO.File.Exists(pOutputFileName))
                    {
                        return new CErrorResult<string>("Il file di output esiste già e non è stato richiesto di sovrascriverlo");
                    }
                    else
                    {
                        var esitoFile = CUtility.EliminaFile(pOutputFileName, false);
                        if (esitoFile.Failure)
                        {
                            return new CErrorResult<string>(esitoFile.GetMessage());
                        }
                    }
                }

                using (PdfDocument outputDocument = new PdfDocument())
                {
                    foreach (string file in pElencoPdfTemp)
                    {
                        // PDFsharp only lets pages be added to another document when the source is
                        // opened with Import mode.
                        using (PdfDocument inputDocument = PdfReader.Open(file, PdfDocumentOpenMode.Import))
                        {
                            for (int i = 0; i < inputDocument.PageCount; i++)
                            {
                                PdfPage page = inputDocument.Pages[i];
                                outputDocument.AddPage(page);
                            }
                        }
                        // The source is deleted as soon as its pages are copied. If a later file
                        // fails to open, the earlier inputs are already gone and no output is
                        // saved.
                        System.IO.File.Delete(file);
                    }
                    outputDocument.Save(pOutputFileName);
                }
                return new CSuccessResult<string>(pOutputFileName);
            }
            catch (Exception ex)
            {
                return CUtility.CreaErroreDaEccezione<string>(ex);
            }
        }
    }
}
