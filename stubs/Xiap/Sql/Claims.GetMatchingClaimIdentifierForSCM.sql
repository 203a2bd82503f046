-- Stand-in for the platform's stored procedure Claims.GetMatchingClaimIdentifierForSCM: the claims
-- (one row per detail, or one for a claim with none) matching every reference given, on the
-- policy when one is given. Columns in the order ClaimService reads them.
SELECT ch.ClaimHeaderID, ch.ClaimReference, ch.InsuranceMarketClaimHeaderReference, cd.ClaimDetailID, cd.ClaimDetailReference
FROM Claims.ClaimHeader ch
LEFT JOIN Claims.ClaimDetail cd ON cd.ClaimHeaderID = ch.ClaimHeaderID
WHERE (@UCR IS NULL OR ch.InsuranceMarketClaimHeaderReference = @UCR)
  AND (@LCO IS NULL OR cd.InsuranceMarketClaimDetailReference = @LCO)
  AND (@SyndicateLineNumber IS NULL OR cd.CustomReference10 = @SyndicateLineNumber)
  AND (@PolicyHeaderID IS NULL OR ch.PolicyHeaderID = @PolicyHeaderID)
ORDER BY ch.ClaimHeaderID, cd.ClaimDetailID
