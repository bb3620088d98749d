using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The order of values matters: each test's variant is stored under its name.
/// </summary>
public enum ProdTestType
{
    IncreasedAds01
}

//////////////////////////////////////////////////////////////////////////
// ProductTester
//
// Product testing utility that sets up product test variants based
// on probability distribution and preserves them between game restarts.
//////////////////////////////////////////////////////////////////////////
public class ProductTester
{
    private Dictionary<ProdTestType, int> test;
    private Dictionary<ProdTestType, string> shortNames;
    private Dictionary<string, ProdTestType> revShortNames;
    public ProdTestType[] ActiveTests;

    //====================================
    // Constructor
    //
    // Initializes all tests
    //====================================
    public ProductTester(ProdTestType[] activeTests=null) {
        ActiveTests = activeTests;

        test = new Dictionary<ProdTestType, int>();
        shortNames = new Dictionary<ProdTestType, string>();
        revShortNames = new Dictionary<string, ProdTestType>();

        InitTest(ProdTestType.IncreasedAds01, "Ads", 98, 2, 0);

        // Ensure all tests have been initialized
        foreach (ProdTestType k in Enum.GetValues(typeof(ProdTestType)))
        {
            if (!test.ContainsKey(k))
            {
                throw new ArgumentException("Missing Initialization for test: " + k.ToString());
            }
        }
    }

    string GetKeyName(ProdTestType type)
    {
        return type.ToString();
    }

    //====================================
    // InitTest
    //
    // Initializes specific test with probability
    // distribution for all variants
    //
    // prob0 - default variant
    // prob1, prob2 - variants 1 and 2
    //====================================
    private void InitTest(ProdTestType type, string shortTestName, float prob0, float prob1=0, float prob2=0)
    {
        if (test.ContainsKey(type))
        {
            throw new ArgumentException("Duplicate test initialization: " + type);
        }
        if (revShortNames.ContainsKey(shortTestName))
        {
            throw new ArgumentException("Duplicate short test name: " + shortTestName);
        }

        float[] probs = new float[] { prob0, prob1, prob2 };
        float probsum = 0;
        foreach (float p in probs)
        {
            if (p < 0)
            {
                throw new ArgumentException("Negative probabilities found in test: " + type.ToString());
            }
            probsum += p;
        }

        string keyName = this.GetKeyName(type);
        if (!PlayerPrefs.HasKey(keyName)) {
            // If initialized for the first time, set the value
            // based on provided weights
            float rnd = UnityEngine.Random.Range(0f, probsum);
            int ix = -1;
            for (int i=0; i<probs.Length; i++) {
                float p = probs[i];
                // This uses <=, so a draw exactly on a boundary goes to the earlier variant.
                if (p >= 0 && rnd <= p) {
                    ix = i;
                    break;
                }
                rnd -= p;
            }
            if (ix == -1) {
                throw new ArgumentException("I have a bug");
            }
            PlayerPrefs.SetInt(keyName, ix);
        }

        int v = PlayerPrefs.GetInt(keyName);

        // Handle test removal
        while (probs[v] == 0) {
            v = (v + 1) % probs.Length;
        }

        revShortNames[shortTestName] = type;
        shortNames[type] = shortTestName;
        test[type] = v;
        Debug.Log(string.Format("Test value for {0}: {1}", type, v));
    }

    public int Test(ProdTestType type)
    {
        return test[type];
    }

    //====================================
    // GetTestSummaryString
    //
    // Returns a concise listing of all
    // test names and variants, or of
    // every test when none were given.
    //
    //====================================
    public string GetTestSummaryString()
    {
        var parts = new List<string>();
        foreach(ProdTestType t in ActiveTests ?? test.Keys.ToArray())
        {
            parts.Add(shortNames[t] + "-" + test[t]);
        }
        return string.Join(",", parts.ToArray());
    }

    // Stores variant 1 for every test
    public void ActivateAll()
    {
        var types = Enum.GetValues(typeof(ProdTestType));
        foreach (ProdTestType type in types)
        {
            PlayerPrefs.SetInt(GetKeyName(type), 1);
        }
    }
}
