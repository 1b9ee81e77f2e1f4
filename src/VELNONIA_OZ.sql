-- VELNONIA_OZ: the tables that OutDatabaseClasses.cs maps
USE [VELNONIA_OZ]
GO

CREATE TABLE [dbo].[tbl_data] (
    [acquiredAt] DATETIME NOT NULL PRIMARY KEY,
    [ch_266] IMAGE NOT NULL,
    [ch_289] IMAGE NOT NULL,
    [ch_316] IMAGE NOT NULL,
    [photon_266] IMAGE NOT NULL,
    [photon_289] IMAGE NOT NULL,
    [photon_316] IMAGE NOT NULL,
    [energy_266] FLOAT NOT NULL,
    [energy_289] FLOAT NOT NULL,
    [energy_316] FLOAT NOT NULL,
    [latitude] FLOAT NOT NULL,
    [longitude] FLOAT NOT NULL,
    [altitude] FLOAT NOT NULL,
    [temperature] FLOAT NOT NULL,
    [humidity] FLOAT NOT NULL,
    [atomPressure] FLOAT NOT NULL,
    [resolution] FLOAT NOT NULL,
    [acc_count] INT NOT NULL
)
GO

CREATE TABLE [dbo].[tbl_running_param] (
    [acquiredAt] DATETIME NOT NULL PRIMARY KEY,
    [gas_pressure] FLOAT NOT NULL,
    [laser_energy] FLOAT NOT NULL,
    [dev_humidity] FLOAT NOT NULL,
    [dev_temperature] FLOAT NOT NULL,
    [env_humidity] FLOAT NOT NULL,
    [env_temperature] FLOAT NOT NULL,
    [env_baro] FLOAT NOT NULL,
    [env_wind_direction] FLOAT NOT NULL,
    [env_wind_speed] FLOAT NOT NULL,
    [cooler_temperature] FLOAT NOT NULL,
    [crystal_temperature] FLOAT NOT NULL,
    [dev_Consumption] FLOAT NOT NULL
)
GO
