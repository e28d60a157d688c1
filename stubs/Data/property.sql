-- Stand-in for the Property module's tables in the Welririx ERP database: property.address.
CREATE SCHEMA IF NOT EXISTS property;

CREATE TABLE property.address (
	addrkey serial PRIMARY KEY,
	hsno varchar(10),
	stno varchar(10),
	predir varchar(4),
	stname varchar(60),
	sttype varchar(10),
	suffix varchar(10),
	area varchar(20),
	subdivcode varchar(20),
	expiredate timestamp
);
