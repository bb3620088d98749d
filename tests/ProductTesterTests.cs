/*
 * Tests ProductTester, which gives each product test a variant and stores it in PlayerPrefs under
 * the test's name. The constructor clears PlayerPrefs, and the assembly attribute runs tests one
 * at a time because PlayerPrefs is shared state. Private initialisation is reached by reflection
 * to check that it rejects bad input.
 */
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ProductTesterTests
{
    public ProductTesterTests()
    {
        PlayerPrefs.DeleteAll();
    }

    [Fact]
    public void VariantIsDrawnOnceAndKept()
    {
        // The first call draws a variant and stores it, and a later call returns a stored 1
        // unchanged.
        int drawn = new ProductTester().Test(ProdTestType.IncreasedAds01);
        Assert.Equal(drawn, PlayerPrefs.GetInt("IncreasedAds01"));

        PlayerPrefs.SetInt("IncreasedAds01", 1);
        Assert.Equal(1, new ProductTester().Test(ProdTestType.IncreasedAds01));
    }

    [Fact]
    public void VariantWithNoWeightMovesOn()
    {
        PlayerPrefs.SetInt("IncreasedAds01", 2);
        // A stored 2 comes back as 0, so a stored variant is not always returned as it is.
        Assert.Equal(0, new ProductTester().Test(ProdTestType.IncreasedAds01));
    }

    [Fact]
    public void DuplicateAndNegativeInitialisationThrow()
    {
        var tester = new ProductTester();
        // InitTest is private, and Invoke wraps its exceptions in TargetInvocationException, which
        // is why the ArgumentException is read from InnerException.
        MethodInfo initTest = typeof(ProductTester).GetMethod("InitTest", BindingFlags.Instance | BindingFlags.NonPublic);
        string Init(object type, string name, float prob0) => Assert.IsType<ArgumentException>(Assert.Throws<TargetInvocationException>(
            () => initTest.Invoke(tester, new object[] { type, name, prob0, 0f, 0f })).InnerException).Message;

        // The constructor has already initialised IncreasedAds01 with the short name "Ads", so
        // reusing either one throws.
        Assert.Contains("Duplicate test initialization", Init(ProdTestType.IncreasedAds01, "New", 1));
        Assert.Contains("Duplicate short test name", Init((ProdTestType)1, "Ads", 1));
        Assert.Contains("Negative probabilities", Init((ProdTestType)2, "Neg", -1));
    }

    [Fact]
    public void ActivateAllStoresVariantOneForTheSummary()
    {
        new ProductTester().ActivateAll();
        var tester = new ProductTester(new[] { ProdTestType.IncreasedAds01 });
        // ActivateAll stores variant 1, which persists in PlayerPrefs, so testers built afterwards
        // report "Ads-1".
        Assert.Equal("Ads-1", tester.GetTestSummaryString());
        Assert.Equal("Ads-1", new ProductTester().GetTestSummaryString());
    }
}
