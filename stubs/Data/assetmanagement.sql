-- Stand-in for the AssetManagement module's tables in the Welririx ERP database: components, water meters and asset locations.
CREATE SCHEMA IF NOT EXISTS assetmanagement;
CREATE SCHEMA IF NOT EXISTS assetmanagement_water;

CREATE TABLE assetmanagement.comp (
	compkey serial PRIMARY KEY,
	unitid varchar(30)
);

CREATE TABLE assetmanagement_water.compwmtr (
	compkey int PRIMARY KEY REFERENCES assetmanagement.comp,
	unitid varchar(30),
	addrkey int,
	position int,
	lowreg int,
	highreg int,
	outforactivity boolean NOT NULL DEFAULT false
);

-- The meter positions of an address: a location of asset type 42 holds the number of each one in position
-- (the meter position search lists positions from the highest number down to 1; none counts as one).
CREATE TABLE assetmanagement.assetlocation (
	locationkey serial PRIMARY KEY,
	addrkey int,
	position int,
	assettype int
);
