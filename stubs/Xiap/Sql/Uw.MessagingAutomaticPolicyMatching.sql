-- Stand-in for the platform's stored procedure [Uw].[MessagingAutomaticPolicyMatching], written
-- from what its caller reads: the headers whose reference is @HeaderReference or whose market
-- reference (IMHR) is @UMR (an empty value matches nothing), with their place in a lineslip:
-- a declaration is the To end of a MasterDeclarations link (3), a master its From end or a
-- lineslip (ProductCategory 1), a standard policy neither. MasterEarning when the lineslip (the
-- header itself or a declaration's master) earns at master level (LineslipBinderEarningMethod 1
-- on its latest version). The first statement tells the reader the columns' SQL Server kinds
-- (bigint, bit). The reader takes it from the first mention of its keyword up to the first
-- semicolon, so these comments name neither.
TYPES nvarchar, bigint, nvarchar, bit, bit, bit, bit;
SELECT h.HeaderReference, h.HeaderID, h.InsuranceMarketHeaderReference AS IMHR,
       EXISTS (SELECT 1 FROM Uw.HeaderToHeaderLink l WHERE l.HeaderIDTo = h.HeaderID AND l.HeaderLinkType = 3) AS IsDeclaration,
       (COALESCE(h.ProductCategory, 0) = 1
        OR EXISTS (SELECT 1 FROM Uw.HeaderToHeaderLink l WHERE l.HeaderIDFrom = h.HeaderID AND l.HeaderLinkType = 3)) AS IsMaster,
       NOT (COALESCE(h.ProductCategory, 0) = 1
            OR EXISTS (SELECT 1 FROM Uw.HeaderToHeaderLink l WHERE (l.HeaderIDTo = h.HeaderID OR l.HeaderIDFrom = h.HeaderID) AND l.HeaderLinkType = 3)) AS IsStandardPolicy,
       EXISTS (SELECT 1 FROM Uw.HeaderVersion v
               WHERE v.IsLatestVersion = 1 AND v.LineslipBinderEarningMethod = 1
                 AND (v.HeaderID = h.HeaderID
                      OR v.HeaderID IN (SELECT l.HeaderIDFrom FROM Uw.HeaderToHeaderLink l WHERE l.HeaderIDTo = h.HeaderID AND l.HeaderLinkType = 3))) AS MasterEarning
FROM Uw.Header h
WHERE (@HeaderReference <> '' AND h.HeaderReference = @HeaderReference)
   OR (@UMR <> '' AND h.InsuranceMarketHeaderReference = @UMR)
ORDER BY h.HeaderReference;
