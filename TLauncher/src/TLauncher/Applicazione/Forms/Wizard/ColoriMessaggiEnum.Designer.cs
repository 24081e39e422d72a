namespace TLauncher.Applicazione.Forms.wizard {
    enum ColoriMessaggiEnum {
        green=0, orange=1, red=2, blue=3
    }
}
