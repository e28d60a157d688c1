-- Stand-in for the module's tables in the Welririx ERP database (Water meter billing routes): PostgreSQL schema metermanagement_water.
CREATE SCHEMA IF NOT EXISTS metermanagement_water;

CREATE TABLE metermanagement_water.readingcycle (
	code varchar(20) PRIMARY KEY,
	description varchar(60),
	effectivedate timestamp,
	expiredate timestamp,
	unitofmeasure varchar(40),
	avgconsumption double precision
);

CREATE TABLE metermanagement_water.route (
	routekey serial PRIMARY KEY,
	routeid varchar(20) NOT NULL UNIQUE,
	description varchar(60),
	cyclecode varchar(20) REFERENCES metermanagement_water.readingcycle,
	interval int,
	timeunit varchar(4),
	routetime varchar(20),
	nextscheddate timestamp,
	lastcompleted timestamp,
	outforactivity boolean NOT NULL DEFAULT false,
	scheduled boolean NOT NULL DEFAULT false,
	avgconsumption double precision
);

CREATE TABLE metermanagement_water.rtaddr (
	rtaddrkey serial PRIMARY KEY,
	routekey int REFERENCES metermanagement_water.route ON DELETE CASCADE,
	addrkey int,
	position int,
	indexno int,
	seqno int,
	fieldcode varchar(20),
	comments varchar(255),
	rereadrequest int,
	manualreview boolean NOT NULL DEFAULT false
);
