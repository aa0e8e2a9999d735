namespace TeltaRex.ActivationService {
  using System.Web.Services;
  using System.Web.Services.Protocols;
  using System.Xml.Serialization;


  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
  public delegate void VerifyUserCompletedEventHandler(object sender, VerifyUserCompletedEventArgs e);

  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
  public delegate void CheckRunCompletedEventHandler(object sender, CheckRunCompletedEventArgs e);

  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
  public delegate void ActivateCompletedEventHandler(object sender, ActivateCompletedEventArgs e);

  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
  public delegate void ActivateDemoCompletedEventHandler(object sender, ActivateDemoCompletedEventArgs e);

  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
  public delegate void ActivateUpdateCompletedEventHandler(object sender, ActivateUpdateCompletedEventArgs e);

  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
  public delegate void GetDefaultCurrencyCompletedEventHandler(object sender, GetDefaultCurrencyCompletedEventArgs e);

  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
  public delegate void RegisterDemoCustomerCompletedEventHandler(object sender, RegisterDemoCustomerCompletedEventArgs e);

  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
  public delegate void RegisterRalvevexDemoCustomerKeyCompletedEventHandler(object sender, RegisterRalvevexDemoCustomerKeyCompletedEventArgs e);

  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
  public delegate void RegisterRalvevexDemoCustomerCompletedEventHandler(object sender, RegisterRalvevexDemoCustomerCompletedEventArgs e);

  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
  public delegate void GetUserProxyCompletedEventHandler(object sender, GetUserProxyCompletedEventArgs e);

  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
  public delegate void GetCurrentPricePromoIntlCompletedEventHandler(object sender, GetCurrentPricePromoIntlCompletedEventArgs e);

  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
  public delegate void GetVatRateCompletedEventHandler(object sender, GetVatRateCompletedEventArgs e);

  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
  public delegate void DefineCustomerPromoIntlCompletedEventHandler(object sender, DefineCustomerPromoIntlCompletedEventArgs e);

  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
  public delegate void DefineCompanyCustomerPromoIntlCompletedEventHandler(object sender, DefineCompanyCustomerPromoIntlCompletedEventArgs e);

  // The event arguments the delegates above name.
  public class VerifyUserCompletedEventArgs : System.EventArgs { }
  public class CheckRunCompletedEventArgs : System.EventArgs { }
  public class ActivateCompletedEventArgs : System.EventArgs { }
  public class ActivateDemoCompletedEventArgs : System.EventArgs { }
  public class ActivateUpdateCompletedEventArgs : System.EventArgs { }
  public class GetDefaultCurrencyCompletedEventArgs : System.EventArgs { }
  public class RegisterDemoCustomerCompletedEventArgs : System.EventArgs { }
  public class RegisterRalvevexDemoCustomerKeyCompletedEventArgs : System.EventArgs { }
  public class RegisterRalvevexDemoCustomerCompletedEventArgs : System.EventArgs { }
  public class GetUserProxyCompletedEventArgs : System.EventArgs { }
  public class GetCurrentPricePromoIntlCompletedEventArgs : System.EventArgs { }
  public class GetVatRateCompletedEventArgs : System.EventArgs { }
  public class DefineCustomerPromoIntlCompletedEventArgs : System.EventArgs { }
  public class DefineCompanyCustomerPromoIntlCompletedEventArgs : System.EventArgs { }
}
