/*
 * Implements IProductInfo and IDisposable for tests, but its constructor throws
 * NotImplementedException, so no instance can be obtained and MockFramework.License fails on each
 * read. The properties are auto-properties with private setters that no code here assigns, so an
 * instance would only ever hold type defaults. Every method, including both Dispose
 * implementations, throws NotImplementedException.
 */
using System;
using System.Collections.Generic;
using ElraNo.net.obteren.arrow.@internal;

namespace ElraNo.net.obteren.arrow.test
{
    class MockLicenseHandler : IDisposable, IProductInfo
    {
        /// <summary>
        /// Both arguments are ignored, and the throw happens before any property is set.
        /// </summary>
        public MockLicenseHandler(APP_TEMPLATE all, APP_PRODUCT autotag)
        {
            throw new NotImplementedException();
        }

        public int Id { get; private set; }

        public APP_PRODUCT Product { get; private set; }

        public PLATFORM Platform { get; private set; }

        public string Company { get; private set; }

        public string Contact { get; private set; }

        public int Version { get; private set; }

        public string VersionStr { get; private set; }

        public int NumMachines { get; private set; }

        public bool IsRevoked { get; private set; }

        public bool IsDemo { get; private set; }

        public bool IsExpress { get; private set; }

        public bool IsEnterprise { get; private set; }

        public bool IsTest { get; private set; }

        public bool IsOem { get; private set; }

        public bool IsAsp { get; private set; }

        public bool IsExcessLicenses { get; private set; }

        public bool IsStudent { get; private set; }

        public bool IsWedOff { get; private set; }

        public int MinVersion { get; private set; }

        public string MinVersionStr { get; private set; }

        public string Footer { get; private set; }

        public int MaxPages { get; private set; }

        public APP_TEMPLATE Template { get; private set; }

        public APP_OUTPUT_FORMAT OutputFormat { get; private set; }

        public MODE Modes { get; private set; }

        public MODE DefaultMode { get; private set; }

        public bool IsScoutLicense { get; private set; }

        /// <summary>
        /// Get-only with no initializer, so only a constructor could set it, and the constructor
        /// sets nothing.
        /// </summary>
        public string ScoutError { get; }

        public DateTime Expires { get; private set; }

        public List<string> Addresses { get; private set; }

        public string CompanyMenu1 { get; private set; }

        public string CompanyMenu2 { get; private set; }

        public string CompanyWebsite { get; private set; }

        public string CompanyWiki { get; private set; }

        public string CompanyName { get; private set; }

        public bool IsForceLurkerOn { get; private set; }

        public bool IsValid(APP_PRODUCT prod)
        {
            throw new NotImplementedException();
        }

        public APP_STATUS GetStatus(APP_PRODUCT prod)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Explicit implementation: a Dispose call through an IProductInfo reference lands here,
        /// while one through IDisposable reaches the separate method below. The class exposes no
        /// public Dispose.
        /// </summary>
        void IProductInfo.Dispose()
        {
            throw new NotImplementedException();
        }

        public void StartLicenseThread()
        {
            throw new NotImplementedException();
        }

        public void StopLicenseThread()
        {
            throw new NotImplementedException();
        }

        public void RequestLicenseCheck(bool forceCheck)
        {
            throw new NotImplementedException();
        }

        public void ReadRegistry(APP_PRODUCT requestedProduct)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reached by a using block or any call through IDisposable, and it throws just like the
        /// IProductInfo version.
        /// </summary>
        void IDisposable.Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
