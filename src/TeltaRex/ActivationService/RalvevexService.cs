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
}
