namespace MessaggiTrayGeco
{
    /// <summary>What a message asks or says (CMessaggioNamedPipesBase.Action). Both ends use this library, so the values only have to agree here.</summary>
    public enum TipoMessaggioEnum
    {
        NonDefinito = 0,
        Ok,
        Hello,
        Test,
        // licence, configuration and workstations
        RichiestaLicenza,
        AggiornamentoConfigurazione,
        AggiornaConfigurazione,
        InformazioniServizi,
        RegistraPostazione,
        RichiestaInformazioniPostazioni,
        RichiestaBackup,
        // CRM: notices, lists, condominiums, Caronte
        RichiestaCfErrati,
        RichiestaListino,
        RichiestaAvvisiElencoSw,
        RichiestaAvvisiDettaglio,
        RichiestaPrivacyCompilaInfoAvviso,
        RichiestaXmlCondomini,
        RichiestaElencoCondomini,
        InvioRichiestaCaronteClienti,
        RichiestaAnaCaronteClienti,
        // invoices, privacy, DURC
        RichiestaElencoFatture,
        RichiestaSearchFattura,
        RichiestaSaveFattura,
        RichiestaDownloadFatture,
        RichiestaUploadDatiPrivacy,
        RichiestaUploadDatiPrivacyV2,
        RichiestaDurc,
        // tax files
        InvioFileF24,
        RichiestaStatoF24,
        RichiestaTotaliCU,
        // postal flows
        RichiestaStatoFlussi,
        RichiestaDettaglioFlusso,
        // PagoPA
        ElencoFlussiPA,
        InvioStatoPagoPA,
        InvioStatoPagoPAUpdate,
        ElencoDownloadPdfPagoPA,
        AnnullaPdfPagoPA,
        RichiestaCodiciFlussoPagoPA,
        // links pipe (desktop shortcuts, scheduled tasks)
        AvvioGestionale,
        EseguiBackupSchedulato,
        MostraLauncherDaLink,
        // launcher -> gestionale
        RicezioneChiamataVoip,
    }
}
