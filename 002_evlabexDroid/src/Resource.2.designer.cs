#pragma warning disable 1591

namespace evlabex.Droid {
    
    
    // Znamená to, že nástroj Xamarin.Android build vygeneroval/aktualizoval toto rozhraní.
    // Zmeny vykonané v tomto súbore môžu spôsobiť nesprávne správanie a zmeny budú stratené
    // v prípade opätovného vygenerovania.

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "12.3.0.26")]
    public partial class Resource {
        public partial class Style {
            static Style()
            {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
            }
        
    }
}
#pragma warning restore 1591
